/*
 * Keeps a persistent, single-instance list of remote stations and maps station IDs to numeric
 * device numbers. It checks stored items first and then asks chat DNS servers, writing any result
 * back as a station item. The own device number and password are cached in fields after the first
 * successful lookup. Link events, subscribed in Start and removed in Stop, update each station's
 * public key, connection state and endpoints.
 */
using System;
using System.IO;
using System.Linq;

namespace Ozeki
{
	/// <summary>
	/// Manages saved/known remote stations.
	/// </summary>
	[OzA_NiceTypeName("Remote stations")]
	[OzA_Icon("User_top_menu.svg")]
	public class OzP2PRemoteStationManager : OzItemManager<OzP2PRemoteStation>
	{
		/// <summary>
		/// Guards only singleton creation in CreateInstance; the lookup methods and cached fields
		/// take no lock.
		/// </summary>
		private static object _sync = new object();
		private string _myDeviceNumber;
		private string _devicePassword;

		/// <summary>
		/// Shared by all stations: set by any link-established event and cleared by any link-lost
		/// event, so it only gates the "Link lost" log message.
		/// </summary>
		private bool wasEstablished;


		/// <summary>
		/// Gets your own device number from this manager, or tries to look it up
		/// using DNS (either locally or on the DNS server).
		/// </summary>
		public bool GetMyDeviceNumber(out string deviceNumber, out string devicePassword)
		{
			// Once a number has been found, later calls skip both the item query and the network.
			if (!string.IsNullOrEmpty(_myDeviceNumber))
			{
				deviceNumber = _myDeviceNumber;
				devicePassword = _devicePassword;
				return true;
			}

			// The stored item is tried before the network; an item missing its number or password
			// falls through to DNS.
			if (getDeviceNumberFromManager(OzFeatureMyComputer.StationID, out deviceNumber, out devicePassword))
			{
				if (!string.IsNullOrEmpty(deviceNumber))
				{
					_myDeviceNumber = deviceNumber;
					_devicePassword = devicePassword;
					return true;
				}
			}

			// On success the DNS step has already saved the station item, so only the cache fields
			// are set here.
			if (getDeviceNumberFromDNS(OzFeatureMyComputer.StationID, out deviceNumber, out devicePassword))
			{
				_myDeviceNumber = deviceNumber;
				_devicePassword = devicePassword;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Uses the first item whose StationID matches. It succeeds only when both number and
		/// password are non-empty; otherwise both outputs are nulled, so callers never get half a
		/// result.
		/// </summary>
		private bool getDeviceNumberFromManager(string stationID, out string deviceNumber, out string devicePassword)
		{
			var devs = Select().Where(x => x.StationID == stationID).Query();
			if (devs.Count == 0)
			{
				deviceNumber = null;
				devicePassword = null;
				return false;
			}
			else
			{
				deviceNumber = devs[0].DeviceNumber;
				devicePassword = (string)devs[0].DevicePassword;
				if (string.IsNullOrEmpty(devicePassword) || string.IsNullOrEmpty(deviceNumber))
				{
					deviceNumber = null;
					devicePassword = null;
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Connects to DNS and downloads your device number from there.
		/// </summary>
		private bool getDeviceNumberFromDNS(string stationID, out string deviceNumber, out string devicePassword)
		{
			// Configured servers are tried in order until one gives a valid reply; with none
			// configured, the failure is logged.
			var chatDNSServers = OzChatDNSServerManager.Instance.Select().Query();
			if (chatDNSServers.Count == 0)
			{
				OzLogger.Log(LogSource, LogLevel.ERROR, "Cannot determine device number. No chat DNS servers found.");
				deviceNumber = null;
				devicePassword = null;
				return false;
			}

			// A null station ID means the own station.
			if (stationID == null) stationID = OzFeatureMyComputer.StationID;
			foreach (var dnsServer in chatDNSServers)
			{
				if (downloadDeviceNumberFromDNSServer(stationID, dnsServer, out deviceNumber, out devicePassword))
				{
					return true;
				}
			}

			deviceNumber = null;
			devicePassword = null;
			return false;
		}

		/// <summary>
		/// Strips spaces and dashes, then requires 9 to 12 digits; "123 456-789" becomes
		/// "123456789" (9 digits) and passes. The out value holds the stripped text even when false
		/// is returned.
		/// </summary>
		public bool isDeviceNumber(string domain, out string deviceNumber)
		{
			deviceNumber = domain.Replace(" ", "").Replace("-", "");
			if (!CyneTraStrings.IsDigitsOnly(deviceNumber)) return false;
			if (deviceNumber.Length < 9 || deviceNumber.Length > 12) return false;
			return true;
		}

		private bool downloadDeviceNumberFromDNSServer(string stationID, OzChatDNSServer dnsServer, out string deviceNumber, out string devicePassword)
		{
			deviceNumber = null;
			devicePassword = null;

			string query;
			// For the own station, the RSA public key is sent URL-encoded so the returned password
			// can be decrypted with the matching private key below; other stations are queried by
			// ID only.
			if (stationID == OzFeatureMyComputer.StationID)
			{
				query = "a=getdevicenumber" + "&station=" + stationID +
						"&publickey=" + CyneTraStrings.UrlEncode(OzFeatureEncryption.RSAKey.PublicKey);
			}
			else
			{
				query = "a=getdevicenumber" + "&station=" + stationID;
			}

			OzLogger.Log(LogSource, LogLevel.DEBUG, dnsServer.QueryURL + "?" + query);
			bool result = OzHttpClient.HttpPOST(dnsServer.QueryURL, query, out var response, out var errorDesc);

			if (!result) return false;

			// The reply must have two or three lines: a 9 to 12 digit number, then the password
			// line.
			string[] lines = response.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
			if (lines.Length < 2 || lines.Length > 3) return false;

			if (!CyneTraStrings.IsDigitsOnly(lines[0])) return false;
			if (lines[0].Length < 9 || lines[0].Length > 12) return false;

			// A second line of five characters or fewer leaves the password null while the number
			// is still stored. A longer line must decrypt to non-empty text, or the reply is
			// rejected.
			if (lines[1].Length > 5)
			{
				devicePassword = OzFeatureEncryption.Decrypt(lines[1], OzFeatureEncryption.RSAKey.PrivateKey);
				if (string.IsNullOrEmpty(devicePassword)) return false;
			}

			deviceNumber = lines[0];

			// Persists the result on the station item, creating it if absent, so later
			// getDeviceNumberFromManager calls can find it.
			var st = FindOrCreateRemoteStation(stationID);
			st.DeviceNumber = deviceNumber;
			st.DevicePassword = (OzPassword)devicePassword;
			UpdateItem(st);

			return result;
		}



		/// <summary>
		/// Gets other's device number from this manager, or tries to look it up
		/// using CHAT DNS (either locally or on the DNS server).
		/// </summary>
		public bool GetOtherDeviceNumber(string stationID, out string deviceNumber)
		{
			// The password is discarded, but the stored check still requires one, so a station
			// saved without a password is looked up again through DNS.
			if (getDeviceNumberFromManager(stationID, out deviceNumber, out var _)) return true;
			if (getDeviceNumberFromDNS(stationID, out deviceNumber, out _)) return true;

			return false;
		}

		/// <summary>
		/// Gets other's station ID from this manager, or tries to look it up
		/// using chat DNS (either locally or on the DNS server).
		/// </summary>
		public bool GetStationID(string deviceNumber, out OzP2PRemoteStation station)
		{
			station = null;

			// Only dashes are removed here, not spaces, and there is no length check; input
			// containing spaces fails the digit test.
			deviceNumber = deviceNumber.Replace("-", "");
			if (string.IsNullOrEmpty(deviceNumber)) return false;
			if (!CyneTraStrings.IsDigitsOnly(deviceNumber)) return false;

			// Stored items are matched on the exact device number first; DNS is used only on a
			// miss.
			var devs = this.Select().Where(x => x.DeviceNumber == deviceNumber).Query();
			if (devs.Count() > 0)
			{
				station = devs[0];
				return true;
			}

			if (getStationIDFromDNS(deviceNumber, out OzP2PRemoteStation st))
			{
				station = st;
				return true;
			}

			return false;
		}

		private bool getStationIDFromDNS(string deviceNumber, out OzP2PRemoteStation st)
		{
			// A found record creates or updates the station item with its station ID, number and
			// home relay, then persists it.
			var entry = OzChatDNSClient.Instance.LookupDNSRecord(deviceNumber, true);
			if (entry != null)
			{
				st = FindOrCreateRemoteStation(entry.StationID);
				st.StationID = entry.StationID;
				st.DeviceNumber = deviceNumber;
				st.HomeRelay = entry.RelayStationID;

				UpdateItem(st);
				return true;
			}
			st = null;
			return false;

		}

		private void S2S_Transport_OnLinkEstablished(object sender, OzP2PConnectionEstablishedArgs e)
		{
			bool is_change = false; // tells if c2c params need to be saved

			// A link from an unknown station creates its item.
			var station = FindOrCreateRemoteStation(e.StationID);

			// The first key seen is simply stored. A different key later replaces the old one and
			// resets that station's store-and-forward queue first.
			if (string.IsNullOrEmpty(station.PublicKey))
			{
				station.PublicKey = e.RSAPublicKey;
				is_change = true;
			}
			if (station.PublicKey != e.RSAPublicKey)
			{
				OzDeliveryQueueStoreAndForward.Instance.ResetQueue(station);
				station.PublicKey = e.RSAPublicKey;
				is_change = true;
			}

			// Only key changes go through UpdateItem; the connection state and endpoint set below
			// are not passed to it here.
			if (is_change)
			{
				UpdateItem(station);
			}

			station.ConnectionState = OzConnectionState.Connected;
			station.RegisterEndpont(e.RemoteEndpoint);
			
			OzLogger.Log(station.LogSource, LogLevel.DEBUG, "Link established " + e.RemoteEndpoint);

			wasEstablished = true;
		}

		private void S2S_Transport_OnLinkLost(object sender, OzP2PConnectionLostArgs e)
		{
			// A lost link for an unknown station is ignored, and no item is created.
			var station = FindStation(e.StationID);
			if (station == null) return;

			station.ConnectionState = OzConnectionState.Disconnected;

			// Logs only when no discovery is in progress and a link was established since the last
			// loss.
			if(!station.IsDiscoveryInProgress && wasEstablished)
			{
				OzLogger.Log(station.LogSource, LogLevel.DEBUG, "Link lost " + e.RemoteEndpoint);
			}

			wasEstablished = false;
		}

		/// <summary>
		/// From station ID returns a nice device number.
		/// </summary>
		public bool GetNiceStationID(string stationID, out string deviceNumber)
		{
			// Left empty whenever false is returned.
			deviceNumber = "";

			// Try getting it from Chat DNS service
			var entry = OzChatDNSClient.Instance.LookupDNSRecord("localhost@" + stationID, true);
			if (entry == null)
			{
				return false;
			}
			if (string.IsNullOrEmpty(entry.DeviceNumber)) return false;
			// Puts dashes between digit groups for display; isDeviceNumber and GetStationID strip
			// them again.
			deviceNumber = CyneTraStrings.ToThousandGroups(entry.DeviceNumber, "-");
			return true;
		}

		private void registerForCleanup()
		{
			OzCleanupManager.Instance.RegisterItemManager(this);
		}

		private void setupLogging()
		{
			// Replaces the log source copied in the constructor with a dedicated one that has its
			// own file and is kept out of syslog.
			M.LogSource = OzLogSource.Create("RemoteStations");
			OzLogConsumerFile.CreateLogFile(M.LogSource, Path.Combine("P2P", "RemoteStations"));
			OzSystemLogger.ExcludeFromSyslog(M.LogSource);

			// Marks each start in the log file.
			OzLogger.Log(M.LogSource, LogLevel.Error, "---------------- (Remote stations) Boot ----------------");
		}



		/// <summary>
		/// Starts this object.
		/// </summary>
		public void Start()
		{
			// Both handlers are needed for station state to follow links; calling Start twice
			// attaches each handler twice, because += does not check for duplicates.
			OzFeatureP2PS2S.S2S_LinkAvailability.OnLinkEstablished += S2S_Transport_OnLinkEstablished;
			OzFeatureP2PS2S.S2S_LinkAvailability.OnLinkLost += S2S_Transport_OnLinkLost;
		}

		/// <summary>
		/// Stops this object.
		/// </summary>
		public void Stop()
		{
			OzFeatureP2PS2S.S2S_LinkAvailability.OnLinkEstablished -= S2S_Transport_OnLinkEstablished;
			OzFeatureP2PS2S.S2S_LinkAvailability.OnLinkLost -= S2S_Transport_OnLinkLost;
		}


		/// <summary>
		/// Finds a remote station in this manager, if it does not exist simply creates it.
		/// </summary>
		public OzP2PRemoteStation FindOrCreateRemoteStation(string station)
		{
			// When nothing matches, a new item is added, so the returned station is always held by
			// the manager; callers save field changes with UpdateItem.
			var res = Select().Where(x => x.StationID == station).Query();
			if (res.Count > 0)
			{
				return res[0];
			}
			else
			{
				var newStation = new OzP2PRemoteStation(station);
				Add(newStation);
				return newStation;
			}
		}

		/// <summary>
		/// Finds a remote station in this manager, if it does not exist it returns null
		/// </summary>
		public OzP2PRemoteStation FindStation(string station)
		{
			// Same query as FindOrCreateRemoteStation, but it never adds an item.
			var res = Select().Where(x => x.StationID == station).Query();
			if (res.Count > 0)
			{
				return res[0];
			}
			else
			{
				return null;
			}
		}

		static OzP2PRemoteStationManager _instance;
		/// <summary>
		/// The instance of this singleton class.
		/// </summary>
		public static OzP2PRemoteStationManager Instance
		{
			get
			{
				// The instance is created on first access.
				if (_instance == null) CreateInstance();
				return _instance;
			}
		}

		public static void CreateInstance()
		{
			// The first check skips the lock once the instance exists; the second stops two
			// threads that both saw null from each creating one.
			if (_instance != null) return;
			lock (_sync)
			{
				if (_instance != null) return;
				_instance = new OzP2PRemoteStationManager();
			}
		}

		/// <summary>
		/// The log source is first copied from the S2S feature and later replaced by setupLogging.
		/// Persistence is set up before the manager registers as the default for OzP2PRemoteStation
		/// items and for cleanup.
		/// </summary>
		private OzP2PRemoteStationManager()
		{
			Name = "Remote stations";
			M.LogSource = OzFeatureP2PS2S.Instance.M.LogSource;

			this.MakePersistent("P2P", "P2P_RemoteStations", "remoteStation_");

			OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzP2PRemoteStation), this, true);

			setupLogging();
			registerForCleanup();
		}
	}
}
