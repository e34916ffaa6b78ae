/*
 * Represents one chat domain whose name also serves as its item ID, and tracks this station's
 * connection to the domain's relay as published in the domain's DNS record. RequestRelayConnection
 * chooses a path. If the relay is this station, it registers locally. If an open connection is
 * already registered, it reuses it. Otherwise it waits for the relay link manager and asks
 * OzRelayManager to set up the connection. handleRelayConnectionEstablished accepts a relay only
 * when its public key matches the DNS-published key, and HandleRelayConnectionLost reverts the
 * state. Each state change raises a "RelayOn" property change that drives the status LED. Init
 * runs from both constructors and after deserialization, and sets up per-domain file logging.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;


namespace Ozeki {

	[OzA_NiceTypeName("Domain", Plural = "Domains")]
	[DataContract(Name = "OzChatDomain", Namespace = "Ozeki")]
	[OzA_Icon("directory_server.png")]
	[OzA_FormHeader(DescriptionLabel="A domain belongs to an organization who maintains it's own peer to peer network.")]
	[OzA_Description("A domain record is created when a user logs into a domain from this host. " +
		"For example, when the user provides test@chatdomain.example as his username, the chat system downloads the DNS record of chatdomain.example and create a connection to it's relay, then it sends the login request to authenticate the user.")]
	public class OzChatDomain : OzManagedItemWithDetails, IOzTabpageProvider, IOzLogSource
	{
		/// <summary>
		/// Section name shared by every control-table attribute in this class, so those entries
		/// appear together under "Connection".
		/// </summary>
		const string ControlTableSection_Connection = "Connection"; 

		/// <summary>
		/// Relay station accepted by handleRelayConnectionEstablished; reset to null when its key
		/// does not match.
		/// </summary>
		private OzP2PRemoteStation _relay;
		// Set to true only when the relay connection is established.
		bool _relayConnectionEstablished;

		/// <summary>
		/// Must equal the Name given to the list and control-table attributes on
		/// RelayRegistrationOn, so the LED refreshes when the state changes.
		/// </summary>
		const string propName_RelayOn = "RelayOn";
		OzRegistrationType _relayRegistrationState;
		/// <summary>
		/// Repeated calls while established are ignored. The flag is set before the key check and
		/// cleared again when the check fails, so a failed relay can be retried later.
		/// </summary>
		public void handleRelayConnectionEstablished(OzP2PRemoteStation relay)
		{
			if (_relayConnectionEstablished)
				return;
			_relayConnectionEstablished = true;
			_relay = relay;


			OzLogger.Log(OzLinkManager_Combined.Instance.M.LogSource,LogLevel.Info,"[Domain: "+DomainName+"] Relay connection established.");
			string received_key = null;
			string received_endpoint= "Undefined relay endpoint";

			// The relay could be the local station itself.
			if(DNSRecord.RelayStationID == OzFeatureMyComputer.StationID)
			{
				received_key = OzFeatureEncryption.RSAKey.PublicKey;
				received_endpoint = "localhost";
			}
			else if(relay == null)
			{
			}
			else
			{
				received_key = relay.PublicKey;
				received_endpoint = relay.NetworkEndpoint;
			}

			// A null relay that is not the local station leaves received_key null, so the check
			// passes only when the DNS key is also null.
			if(DNSRecord.RelayPublicKey != received_key)
			{
				OzLogger.Log(this.logSources, LogLevel.Error,  "[Security warning] Relay public key received, does not match public key published in DNS for domain " + DomainName + ". Received: " + received_key +". DNS: "+ DNSRecord.RelayPublicKey + ". Relay connection refused.");
				// Reverting to Registering, rather than to a failed state, leaves the domain ready
				// for another connection attempt.
				_relayConnectionEstablished = false;
				_relay = null;
				RelayRegistrationState = OzRegistrationType.Registering;
				return;
			}
			RelayRegistrationState = OzRegistrationType.Registered;
			OzLogger.Log(this.logSources, LogLevel.Debug,  "Relay registration... network link up. Relay: "+ received_endpoint + ". Domain " + DomainName);
			OzChatDomainManager.Instance.CallOnDomainConnection_Established(this.DomainName);
		}
		/// <summary>
		/// Returns early unless a connection was established, so the lost notification fires once
		/// per established connection. _relay keeps its last value.
		/// </summary>
		public void HandleRelayConnectionLost()
		{
			if (_relayConnectionEstablished == false)
				return;
			_relayConnectionEstablished = false;
			OzLogger.Log(OzLinkManager_Combined.Instance.M.LogSource,LogLevel.Info,"[Domain: "+DomainName+"] Relay connection lost.");
			
			OzLogger.Log(this.logSources, LogLevel.Debug, "Relay connection lost for domain "+DomainName);
			RelayRegistrationState = OzRegistrationType.Registering;
			OzChatDomainManager.Instance.CallOnDomainConnection_Lost(this.DomainName, "Relay connection lost");
		}

		[OzA_List(Name = "RelayOn", Label="Relay", Type = typeof(OzGPC_ConnectionStatusIndicationLed), Order=40)]
		[OzA_Details_ControlTable("RelayOn", Label="Relay", Type = typeof(OzGPC_ConnectionStatusIndicationLed), Section=ControlTableSection_Connection)]
		public OzConnectionState RelayRegistrationOn
		{
			// Example: Registered maps to Connected (green LED), Redirecting maps to Warning, and
			// Registering or any other state maps to Disconnected.
			get
			{
				if (RelayRegistrationState == OzRegistrationType.Registered)
					return OzConnectionState.Connected;
				if(RelayRegistrationState == OzRegistrationType.Redirecting)
					return OzConnectionState.Warning;
				return OzConnectionState.Disconnected;
			}
		}

        [DataMember]
		[OzA_Details_ControlTable("Domain", Label="Domain", Section=ControlTableSection_Connection)]
		[OzA_List(Name="Name", Label="Domain", Order = 0, Visible = OzVisibility.VisibleOnCondition)] // To display the name properly in the List
		public override string Name
		{
			get { return base.Name; } 
			// Setting ID together with the name keeps the domain name as the item's identifier;
			// for example, Name "chatdomain.example" also makes ID "chatdomain.example".
			set
			{ 
				this.ID = value;
				base.Name = value; 
			}
		}

        public string DomainName
		{
			get {
				return base.Name; 
			}
		}

        public bool DomainAvailableAtRelay
        {
			// True only when the DNS record names a relay station, that station is known locally,
			// and its DomainControllerAvailability has an entry for this domain.
			get
            {
                OzChatDNSRecord dnsRecord = DNSRecord;
                if (dnsRecord == null || String.IsNullOrEmpty(dnsRecord.RelayStationID))
                {
                    return false;
                }
                OzP2PRemoteStation relay = OzP2PRemoteStationManager.Instance.FindStation(dnsRecord.RelayStationID);
                if (relay == null)
                    return false;
                return relay.DomainControllerAvailability.ContainsKey(DomainName);
            }
        }

        public virtual string LocalStationPassword { get; set; }

		OzLogSource domainLogSource;
		/// <summary>
		/// Messages logged here go to both the P2P feature log and this domain's own log;
		/// AddLogSource extends the array.
		/// </summary>
		OzLogSource[] logSources;
		public OzLogSource LogSource
		{
			get { return domainLogSource;}
		}


		#region DNS

		public virtual OzChatDNSRecord DNSRecord
		{
			// Each read performs a fresh lookup, so getters that read DNSRecord several times,
			// such as RelayEndpoint, make repeated lookups.
			get
			{
				return OzChatDNSClient.Instance.LookupDNSRecord(DomainName,true);
			}
		}

		[OzA_List(Name="Relay", Order = 10)]
		[OzA_Details_ControlTable("RelayEndpoint", Label="Relay", Section = ControlTableSection_Connection)]
		public string RelayEndpoint
		{
			// Returns an empty string rather than null when no DNS record is found, so list and
			// detail cells show blank.
			get
			{
				if (DNSRecord != null)
				{
					return DNSRecord.RelayEndpoint;
				}
				return "";
			}
		}

		public OzRegistrationType RelayRegistrationState
		{
			get { return _relayRegistrationState; }
			// Raises the property change on every assignment, even when the value is unchanged.
			set { _relayRegistrationState = value;
				CallOnPropertyChanged(propName_RelayOn); }
		}

		// Set once this station has registered itself in its local relay.
		static bool localRelayRegistered;
		/// <summary>
		/// Returns true only on the first call for the local station's ID. Its caller then stops,
		/// because the local relay needs no network connection.
		/// </summary>
		private bool RegisterToLocalRelayNeeded(string stationID)
		{
			if (localRelayRegistered)
				return false;
			// We should only register to the local station if the local station is the station we want to connect to
			if(stationID != OzFeatureMyComputer.StationID)
				return false;
			// Register to local station as a switch station
			localRelayRegistered = true;
			OzChatClient.Instance.SendStationRegistrationInRelayRequestNow(OzFeatureMyComputer.StationID, OzFeatureEncryption.RSAKey.PublicKey, OzFeatureMyComputer.Instance.IPAddress);
			return true;
		}

        public void RequestRelayConnection()
        {
            if (DNSRecord == null)
            {
                return;
            }
            // In case we want to connect to the local station, we don't have to make a network call.
            if (RegisterToLocalRelayNeeded(DNSRecord.RelayStationID))
                return;
			string endpointToConnect;

			// Reuses an open connection. The relay is marked as requested by this side and its DNS
			// entry is corrected to the endpoint in use. It counts as established at once only if
			// it is already registered in the remote relay. Otherwise it falls through to a full
			// setup.
			if(OzRelayManager.Instance.IsRelayConnectionOpen(DNSRecord.RelayStationID, out endpointToConnect))
			{
				OzP2PRemoteStation relay = OzP2PRemoteStationManager.Instance.FindStation(DNSRecord.RelayStationID);
				relay.IsConnectionRequestedByMe = true;
				OzRelayManager.Instance.FixRelayDns(relay, endpointToConnect);
				if(relay.IsRegisteredInRemoteRelay == true)
				{
					handleRelayConnectionEstablished(relay);
					return;
				}
			}

			// Blocks the calling thread until the relay link manager signals that it has started,
			// then requests setup for a list containing only this domain.
			OzRelayLinkManager.Instance.Started.WaitOne();
			List<string> domains = new List<string>();
			domains.Add(DomainName);
			OzRelayManager.Instance.SetupRelayConnectionsForDomains(domains);
        }
		#endregion



		#region Client side
		
		public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
		{
			return GetTabsDefault();
		}
		/// <summary>
		/// Provides only the Events tab.
		/// </summary>
		protected List<OzProvidedTabPage> GetTabsDefault()
		{
			var result  = new List<OzProvidedTabPage>();

			if (this != null) result.Add(OzGPC_EntityDetails.createTab_Events(this));
			return result;
		}
		#endregion

		#region constructors

		public OzChatDomain()
		{
			Init();
		}
		/// <summary>
		/// Name is set before Init because initLogging names the log source and log file after it.
		/// </summary>
		public OzChatDomain(string domainName)
		{
			Name = domainName;
			Init();
		}

        /// <summary>
        /// Data contract deserialization does not run constructors, so Init is called here after
        /// the restored Name is available.
        /// </summary>
        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            Init();
        }
        #endregion

        /// <summary>
        /// Builds a new array instead of changing the existing one.
        /// </summary>
        public void AddLogSource(OzLogSource logSource)
		{
			var tmp = logSources.ToList();
			tmp.Add(logSource);
			logSources = tmp.ToArray();
		}
		private void Init()
		{
			initLogging();
			RelayRegistrationState = OzRegistrationType.Registering;
		}

		private void initLogging()
		{
			// Points the item's own log source at the P2P feature log. Per-domain messages go to a
			// file named "P2P Domain <Name>.log" under a "P2P" folder and are kept out of syslog.
			M.LogSource = OzFeatureP2P.Instance.M.LogSource;

			domainLogSource = OzLogSource.Create("Domain_"+Name);
			logSources = new OzLogSource[] {OzFeatureP2P.Instance.M.LogSource, domainLogSource};

            OzLogConsumerFile filelogger = new OzLogConsumerFile(new OzLogConsumerFileConfig(System.IO.Path.Combine ( "P2P", "P2P Domain " + Name +".log")));
			OzSystemLogger.RegisterLogConsumer(domainLogSource, filelogger);
			OzSystemLogger.ExcludeFromSyslog(domainLogSource);
		}
	}
}
