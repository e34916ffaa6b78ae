using Ozeki.VoIP;
using System;
using Ozeki.Common;
namespace Ozeki.PBX
{
	/// <summary>
	/// Specialized implementation of ICallManager
	/// It is the core of the Ozeki PBX.
	/// </summary>
	[OzA_NiceTypeName("PBX call manager")]
	public class OzPbxCallManager : CallManager, ICallManager
	{
		private static readonly object _sync = new object();

		private const string LicenseExtension = "LicenseExtension";

		private int _defaultRingTime;

		private SessionMode _sessionMode;

		private static OzPbxCallManager _instance;

		/// <summary>
		/// Starts the call manager.
		/// </summary>
		public void Start()
		{
			// Re-applies the stored values through the overridable properties, so any setter logic
			// runs on start.
			SessionMode = _sessionMode;
			DefaultRingTime = _defaultRingTime;
		}

		/// <summary>
		/// Sets the session mode for the OzPbxCallManager based on the configuration settings.
		/// </summary>
		/// <param name="config">an instance of the OzConf_Pbx_CallSettings class containing the configuration settings for the OzPbxCallManager.</param>
		public void SetSessionMode(OzConf_Pbx_CallSettings config)
		{
			// Relayed mode sends media through the PBX. Direct mode leaves the endpoints to
			// exchange media themselves.
			SessionMode = (config.EnableRelayedCalls ? SessionMode.Relayed : SessionMode.Direct);
		}

		/// <summary>
		/// Stops the Call Manager.
		/// </summary>
		public void Stop()
		{
		}

		public override string ToString()
		{
			return "Ozeki PBX Call Manager";
		}

		/// <summary>
		/// Routes the call to the specified destination.
		/// </summary>
		/// <param name="caller">The caller.</param>
		/// <param name="destination">The destination.</param>
		public override void RouteCall(ISessionCall caller, Destination destination)
		{
			base.RouteCall(caller, destination);
		}

		/// <summary>
		/// A session counts when either side belongs to an extension of type "LicenseExtension".
		/// </summary>
		private bool IsInSession(ISession session)
		{
			if (session.CalleeInfo.Owner.Type == LicenseExtension)
			{
				return true;
			}
			if (session.CallerInfo.Owner.Type == LicenseExtension)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gets or sets the dial plan.
		/// </summary>
		/// <value>
		/// The dial plan.
		/// </value>
		public override IDialplanProvider DialplanProvider
		{
			get
			{
				// This always returns the shared dial plan singleton, and the setter ignores any
				// assignment.
				return OzPbxDialPlan.Instance;
			}
			set
			{
			}
		}

		/// <summary>
		/// Gets or sets the default ring time.
		/// </summary>
		/// <value>
		/// The default ring time.
		/// </value>
		public override int DefaultRingTime
		{
			get
			{
				return _defaultRingTime;
			}
			set
			{
				_defaultRingTime = value;
			}
		}

		/// <summary>
		/// Gets or sets the session mode of the SessionManager object.
		/// </summary>
		/// <value>
		/// The session mode.
		/// </value>
		public override SessionMode SessionMode
		{
			get
			{
				return _sessionMode;
			}
			set
			{
				_sessionMode = value;
			}
		}

		/// <summary>
		/// Gets the PbxCallManager instance.
		/// </summary>
		public static OzPbxCallManager Instance => _instance;

		private OzPbxCallManager(DependencyContainer container)
			: base(container)
		{
		}

		/// <summary>
		/// Register the creator function in the PBX dependency graph.
		/// </summary>
		public static void RegisterConstructorInDependencyGraph()
		{
			PBXDependencyGraph.CallManagerConstructor = CreateInstance;
		}

		/// <summary>
		/// Sets the instance.
		/// </summary>
		public static OzPbxCallManager CreateInstance(DependencyContainer container)
		{
			// The lock makes sure concurrent callers share a single instance. Later calls return
			// it unchanged and ignore their container.
			lock (_sync)
			{
				if (_instance != null)
				{
					return _instance;
				}
				_instance = new OzPbxCallManager(container);
				_instance.Init();
				return _instance;
			}
		}

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		public void Init()
		{
			// The default ring time is 90, and the default session mode is Relayed until
			// SetSessionMode applies the configuration.
			_defaultRingTime = 90;
			_sessionMode = SessionMode.Relayed;
		}
	}
}
