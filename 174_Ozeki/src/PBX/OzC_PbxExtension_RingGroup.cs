/*
 * Ring group extension that creates an OzRingingGroupCallHandler from its configuration for each
 * incoming call. It keeps that handler in a concurrent list until the handler reports completion.
 * GetMainCall searches those live handlers for the group call tied to a given call. The sync
 * object and the list are created in PerformInitLoadedOrCreated3, so OnCalled and GetMainCall
 * depend on that having run first.
 */
using Ozeki.Common;
using Ozeki.VoIP;
using Ozeki.Media;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki.PBX
{
	[OzA_NiceTypeName("Ring group")]
	[OzA_Icon("ozring-group-extension.svg")]
	[OzA_Description("Ring group is a group of extensions which can be called at once with different calling strategies by calling a single number.", DescriptionTitle = "Standard Extensions", Order = -1000)]
	[OzA_FormHeader(DescriptionLabel = "Please specify the general settings of the ring group.")]
	[DataContract(Name = "OzC_PbxExtension_RingGroup", Namespace = "Ozeki.PBX")]
	public class OzC_PbxExtension_RingGroup : OzC_PbxExtension_Service, IOzRingingGroupExtension, IOzMainCallGetter
	{
		private ConcurrentList<OzRingingGroupCallHandler> callHandlers;
		private object sync;

		protected override void CreateDefaultConfig()
		{
			Config = new OzConf_C_PbxExtension_RingGroup();
		}

		public OzConf_C_PbxExtension_RingGroup RingGroupConfig
		{
			get { return Config as OzConf_C_PbxExtension_RingGroup; }
		}
		protected override IExtensionBase CreateExtension()
		{
			// With an empty member list there is nothing to ring, so creation fails by returning
			// null after logging an error.
			if (RingGroupConfig.MemberIDs.Count == 0)
			{
				OzLogger.Log(LogSource, LogLevel.Error, "Failed to initialize ring group, no member specified.");
				return null;
			}

			return this;
		}

		public List<string> Members
		{
			// Returns a copy, so callers can change it without altering the configured member IDs.
			get { return new List<string>(RingGroupConfig.MemberIDs); }
		}
		public void OnCalled(IPBXCall call, IncomingCallParams callParams)
		{
			lock (sync)
			{
				var callHandler = new OzRingingGroupCallHandler(call, this, LogSource, RingGroupConfig);
				callHandlers.Add(callHandler);
				callHandler.OnCompleted += HandlerCompleted;
			}
		}

		public ICall GetMainCall(ICall call)
		{
			// Handlers are visited in list order, and the first non-null match is returned.
			foreach (var handler in callHandlers)
			{
				ICall mainCall = handler.GetFirstRingGroupCall(call);
				if (mainCall != null)
					return mainCall;
			}
			return null;
		}

		private void HandlerCompleted(object sender, VoIPEventArgs<OzGroupQueueResult> e)
		{
			var handler = sender as OzRingingGroupCallHandler;
			if (handler == null)
				return;

			// Unsubscribing before removal breaks the handler's link to this extension once its
			// call is done.
			handler.OnCompleted -= HandlerCompleted;
			callHandlers.TryRemove(handler);
		}

		public OzC_PbxExtension_RingGroup()
		{
		}

		public OzC_PbxExtension_RingGroup(string phoneNumber) : base(phoneNumber)
		{
		}

		protected override void PerformInitLoadedOrCreated3(OzCreateAction createAction)
		{
			sync = new object();
			callHandlers = new ConcurrentList<OzRingingGroupCallHandler>();
		}
	}
}
