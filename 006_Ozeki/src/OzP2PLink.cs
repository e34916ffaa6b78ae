/*
 * Models one network link to a remote station and exposes its station ID, endpoint, mode, version
 * and state to the list and details views through attributes. The parameterized constructor fills
 * the identity fields, sets the state to Connecting, builds the log sources and starts the age
 * clock. Assigning Connection points that connection's stack logging at M.LogSource. Log files are
 * keyed by remote host in a static dictionary, so links to the same host share one file consumer.
 * Disposal unregisters the log sources and shuts down the connection, and ignores any exception it
 * raises.
 */
using Ozeki.Libs.Win32;
using Ozeki.Libs.Rsos;
using Ozeki.Libs.Oml;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.IO;

namespace Ozeki
{
	[OzA_NiceTypeName("Network link")]
	[OzA_Icon("OzIcon_tech_support/016-antenna.svg")]
	[OzA_Description("This is a link to another node in the chat network. Outgoing connections are maintained and treated as permanents. Incoming connections are temporary.")]
	[DataContract(Name = "OzP2PLink", Namespace = "Ozeki")]
	public class OzP2PLink : OzManagedItemWithName, IOzLogSource, IOzUpdateNotification, IOzTabpageProvider
	{
		#region structure
		/// <summary>
		/// Backing field for RemoteStationID. It is changed only through that setter, which also
		/// rebuilds the station log source.
		/// </summary>
		private string _remoteStationID;
		private string _remoteEndPoint;
		public string RemoteStationPublicKey;
		public DateTime DateCreated; //Ozeki.Libs.Rsos.OzDateTime mysql time for connection
		public DateTime DateTraffic; //Ozeki.Libs.Rsos.OzDateTime mysql time last pdu
		public OzConnectionState ConnectionState;   //Pending, Closed, Open
		public const string UNDEFINED_REMOTESTATION_ID = "Undefined";
		public OzHeartBeatEntry HandshakeRequest;
		public string requestedID;	//if incoming OR outgoing we may NOT know the exact ID (a..q)
		public string RemoveReason;	//if set the link is scheduled to be removed
		public bool welcomeResent;	//if incoming and undefined welcome is resent once
		public int welcomeReceived;	//if insecure zombie, only positive if 'newplayer' 
		public int Priority;		//connection priority used for link sorting
		/// <summary>
		/// Only the parameterized constructor creates this lock, so a link made with the
		/// parameterless constructor has it null.
		/// </summary>
		public object ConnectionSetupLock;		//needed when connection setup is in progress
		public DateTime DateLastConnectionSetupAttempt;
		private OzP _connection;		//API - P connection object
		public OzLogSource LogSourceP2P;		/// Used when sending log entries to the log consumer created
		public OzLogSource LogSourceStation;		/// Used when sending log entries to the log consumer created
		/// <summary>
		/// Shared by all links and keyed by the host-derived file name, not the full endpoint. Two
		/// links to the same host on different ports therefore reuse one OzLogConsumerFile.
		/// </summary>
		private static ConcurrentDictionary<string, OzLogConsumerFile> logConsumers = new ConcurrentDictionary<string, OzLogConsumerFile>();
		#endregion

		#region public properties
		[OzA_List("Mode")]
		[OzA_Details_ControlTable("Mode", Section = "Connection", Type = typeof(OzGPC_Label))]
		public OzConnectionSetupType ConnectionSetupType { get; set; }

		[OzA_List("Remote Station ID", Type = typeof(OzGPC_StationID), Order = -9)]
		[OzA_Details_ControlTable("Station", Section = "Connection", Type = typeof(OzGPC_StationID))]
		public string RemoteStationID
		{
			get
			{
				return _remoteStationID;
			}

			set
			{
				// Null or empty input is ignored, so an ID that has been set can never be cleared
				// here.
				if (string.IsNullOrEmpty(value))
				{
					return;
				}

				// Returning on an unchanged value keeps a second LogSourceStation from being
				// created for the same ID.
				if (_remoteStationID == value)
				{
					return;
				}

				_remoteStationID = value;

				createStationLinkLogsource();
			}
		}

		[OzA_List("Remote endpoint (Link)")]
		[OzA_Details_ControlTable("Link", Section = "Connection", Type = typeof(OzGPC_Label))]
		public string RemoteEndPoint
		{
			// Falls back in order: the stored endpoint, then the live connection's endpoint, then
			// a fixed placeholder text. The getter therefore never returns null or empty.
			get
			{
				if (!string.IsNullOrEmpty(_remoteEndPoint))
				{
					return _remoteEndPoint;
				}
				if (Connection != null && !string.IsNullOrEmpty(Connection.RemoteEndPoint))
				{
					return Connection.RemoteEndPoint;
				}
				return "No stored remote station endpoint";
			}
			set { _remoteEndPoint = value; }
		}

		[OzA_List("Version", Type = typeof(OzGPC_StationID), Order = 800)]
		[OzA_Details_ControlTable("Version", Section = "Connection", Type = typeof(OzGPC_Label))]
		public string RemoteStationVersion { get; set; }

		[OzA_Details_ControlTable("My public IP", Section = "Connection", Type = typeof(OzGPC_Label))]
		public string LocalEndpointPublic { get; set; }


		/// <summary>
		/// Both stamps get the same instant, so a fresh link shows traffic at its creation time.
		/// </summary>
		public void ResetAge()
		{
			DateCreated = OzDateTime.Now;
			DateTraffic = DateCreated;
		}

		/// <summary>
		/// True while fewer than sec seconds have passed since DateCreated. For example, with a
		/// link created 10 s ago, sec = 30 returns true and sec = 5 returns false.
		/// </summary>
		public bool IsYoungerThenSeconds(int sec)
		{
			if (DateCreated.AddSeconds(sec) > DateTime.Now)
			{
				return true;
			}
			return false;
		}

		[OzA_List("State", Type = typeof(OzGPC_ConnectionStatusIndicationLed), Order = -10)]
		[OzA_Details_ControlTable("State", Section = "Connection", Type = typeof(OzGPC_ConnectionStatusIndicationLed), Order = -10)]
		public IOzConnectionManagement ConnectionStateInfo
		{
			// Hands the connection object to the status LED control through its
			// IOzConnectionManagement interface. The value is null when no connection is attached.
			get
			{
				return Connection;
			}
		}

		public override string ToString()
		{
			StringBuilder r = new StringBuilder("Link");

			if (!string.IsNullOrEmpty(RemoteEndPoint))
			{
				r.Append(" (" + RemoteEndPoint + ") ");
			}

			return r.ToString();
		}
		#endregion

		#region PPI
		public OzP Connection
		{
			get
			{
				return _connection;
			}
			// Every assignment reruns the logging setup for the new connection. Assigning null
			// only clears the reference.
			set
			{
				_connection = value;

				setupLogSource();
			}
		}

		private void setupLogSource()
		{
			if (_connection == null)
			{
				return;
			}

			// The connection stack logs into this link's own log source, and the top layer is
			// switched to log traffic as plain text.
			_connection.Stack.LogSource = M.LogSource;

			_connection.Stack.TopLayer.Config.CanLogCommunication = true;

			_connection.Stack.TopLayer.LogFormatter = new OzLogFormatter_PlainText();

			OzLogger.Log(M.LogSource, LogLevel.Debug, "[P2PLink] P2P link setup for connection: " + _connection.LayerBelowToTheBottom.Config);

		}

		public void DetachConnection()
		{
			// Shuts down the current connection before dropping the reference.
			DetachConnection(Connection);

			Connection = null;
		}

		public void DetachConnection(OzP conn)
		{
			if (conn == null) { return; }
			if (conn.Stack == null) { return; }

			try
			{
				// When a keep-alive layer exists, reconnection and pings are switched off and its
				// connection management is disabled before the managed disconnect, so keep-alive
				// handling does not act on the closed link. Without that layer, the connection is
				// disconnected directly. Any exception is swallowed.
				OzP_KeepAlive ka = conn.Stack.FindLayerByType<OzP_KeepAlive>();

				if (ka != null)
				{
					ka.KeepAliveTimer.Config.KeepConnectionEnabled = false;
					ka.KeepAliveTimer.Config.KeepalivePingsEnabled = false;

					ka.KeepAliveTimer.DisableConnectionManagement();

					ka.DisconnectManaged(true);
				}
				else
				{
					conn.Disconnect();
				}
			}
			catch
			{
			}
		}
		#endregion

		#region log
		public OzLogSource LogSource
		{
			get
			{
				return M.LogSource;
			}

		}

		#region connected to the P2P link
		/// <summary>
		/// Must run after RemoteEndPoint is set, because both log source names and the file name
		/// are derived from it. The file is written under P2P/Links as &lt;host&gt;.txt, and an
		/// existing consumer for that host is registered again instead of a new file being created.
		/// </summary>
		private void setupLogging()
		{
			// Creates and configures the log file
			M.LogSource = OzLogSource.Create(RemoteEndPoint);

			// Configures and assigns new log entry consumer

			string host;
			int port;

			CyneTraStrings.GetHostPort(RemoteEndPoint, out host, out port);

			string filename = host;

			filename = CyneTraStrings.ToFileName(filename);
			filename = filename + ".txt";

			OzLogConsumerFile lcf;

			if (logConsumers.TryGetValue(filename, out lcf))
			{
				OzSystemLogger.RegisterLogConsumer(M.LogSource, lcf);
			}
			else
			{
				lcf = OzLogConsumerFile.CreateLogFile(M.LogSource, Path.Combine("P2P", "Links", filename));
				logConsumers.TryAdd(filename, lcf);	/// Don't care if not added
			}

			OzSystemLogger.ExcludeFromSyslog(M.LogSource);
			OzLogger.Log(M.LogSource, LogLevel.Debug, "------------- Create -------------");

			// A second source, kept only in the memory cache and left out of the syslog, which
			// feeds the P2P tab.
			LogSourceP2P = OzLogSource.Create(RemoteEndPoint + " (P2P)"); // Creates and configures the log file P2P:
			OzLogConsumerMemCache.Create(LogSourceP2P);
			OzSystemLogger.ExcludeFromSyslog(LogSourceP2P);
		}

		private void createStationLinkLogsource()
		{
			LogSourceStation = OzLogSource.Create(_remoteStationID + " (Link)");
			OzLogConsumerMemCache.Create(LogSourceStation);
			OzSystemLogger.ExcludeFromSyslog(LogSourceStation);
		}

		private void destroyLogging()
		{
			OzSystemLogger.UnregisterLogSource(M.LogSource);
			OzSystemLogger.UnregisterLogSource(LogSourceP2P);
		}
		#endregion
		#endregion

		#region core
		/// <summary>
		/// False at construction. It becomes true on the first Added, BelowUpdated or TermUpdated
		/// event and is not reset in this class.
		/// </summary>
		public bool RelevantForUpperLayers;

		protected override bool HandleOnUpdated(OzUpdateEventType type)
		{
			if (type == OzUpdateEventType.Added ||
				type == OzUpdateEventType.BelowUpdated ||
				type == OzUpdateEventType.TermUpdated)
			{
				RelevantForUpperLayers = true;
			}

			return base.HandleOnUpdated(type);
		}

		protected override void SafeDispose()
		{
			try
			{
				// Logging is torn down first, then the connection is detached.
				destroyLogging();
				DetachConnection();
			}
			catch
			{
				/// Usually we're still in OzManagedItem.Safedispose, safedispose has far more
				/// reachable candidates for throwing exceptions, so we can wipe what's kept inside the Try-Catch.
			};
		}
		#endregion

		#region construction
		public OzP2PLink()
		{
			RelevantForUpperLayers = false;
		}

		/// <summary>
		/// Because the RemoteStationID setter ignores null or empty values, passing one here leaves
		/// the ID unset and creates no LogSourceStation.
		/// </summary>
		public OzP2PLink(OzConnectionSetupType connectionMode, string remoteStationID, string remoteEndpoint) : this()
		{
			ConnectionSetupType = connectionMode;
			this.RemoteStationID = remoteStationID;
			RemoteEndPoint = remoteEndpoint;
			welcomeResent = false;
			welcomeReceived = 0;
			ConnectionSetupLock = new object();

			ConnectionState = OzConnectionState.Connecting;

			// Runs after the endpoint is assigned, since the log sources are named from it.
			// ResetAge comes last and stamps the creation time.
			setupLogging();
			ResetAge();
		}
		#endregion

		#region website messages
		[OzA_List("Details", Type = typeof(OzGPC_Button_Details), Order = 1000, SearchIgnore = true)]
		public OzManagedItem ButtonDetails
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Ignores the request parameters and always returns the same two log tabs.
		/// </summary>
		public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
		{
			return GetTabsDefault();
		}

		protected List<OzProvidedTabPage> GetTabsDefault()
		{
			List<OzProvidedTabPage> a = new List<OzProvidedTabPage>();

			// The Network tab (the M.LogSource events) comes before the P2P tab.
			a.Add(createTab_EventsNet());
			a.Add(createTab_EventsP2P());

			return a;
		}

		public OzProvidedTabPage createTab_EventsP2P()
		{
			OzGPC_Logviewer nt_e = new OzGPC_Logviewer(LogSourceP2P);
			return new OzProvidedTabPage("P2P", nt_e, "events.svg", OzVisibility.VisibleOnCondition, "OzBlueControlButton OzControlButton");
		}

		public OzProvidedTabPage createTab_EventsNet()
		{
			OzGPC_Logviewer nt_e = new OzGPC_Logviewer(LogSource);
			return new OzProvidedTabPage("Network", nt_e, "events.svg", OzVisibility.VisibleOnCondition, "OzBlueControlButton OzControlButton");
		}
		#endregion
	}
}
