/*
 * Keeps a persistent singleton collection of chat domains keyed by name and reacts to relay and
 * station events by telling the affected domains that their relay link came up or went down. Most
 * event handlers hand their work through RunJobSync on the private thread module to the
 * My-prefixed methods. Connect is the login entry point: an unknown domain is added, which asks
 * DNS for its record, and returns false, while a known domain must pass three checks. Outcomes
 * reach listeners through the events raised in the Event Calls region. The constructor builds the
 * thread module, Start attaches the handlers and starts it, and Stop detaches them and asks the
 * thread to stop.
 */
using Ozeki.Gui;
using System.Linq;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// Singleton class to list all domains, and manage  client connections to these domains.
    /// </summary>
    public class OzChatDomainManager : OzItemManager<OzChatDomain>
    {
        /// <summary>
        /// Lock object for the lazy creation in Instance.
        /// </summary>
        private static readonly object _sync = new object();
        /// <summary>
        /// Set on the first access to Instance; nothing in this class clears it.
        /// </summary>
        private static OzChatDomainManager _instance;

        /// <summary>
        /// Carries the domain name; MyDomainControllerAvailabilityUpdate raises it when the
        /// controller reports a nonzero connection state.
        /// </summary>
        public event System.EventHandler<OzEventArgs<string>> OnDomainConnectionEstablished;
        /// <summary>
        /// Carries the domain name and a readable reason; raised on deletion, on a rejected login,
        /// and before each of the two controller failure events.
        /// </summary>
        public event System.EventHandler<OzEventArgs<string, string>> OnDomainConnectionLost;
        public event System.EventHandler<OzEventArgs<string>> OnDomainControllerRegistrationFailed;
        public event System.EventHandler<OzEventArgs<OzChatDomain>> OnDomainControllerRegistrationSuccess;
        public event System.EventHandler<OzEventArgs<string>> OnDomainControllerConnectionLost;

        /// <summary>
        /// Thread module that runs the jobs queued through RunJobSync; created in the constructor,
        /// started in Start, disposed in SafeDispose.
        /// </summary>
        private OzThreadModule _myThread;
        /// <summary>
        /// Runs on the raising thread, not through _myThread. It first notifies the domains the
        /// failed relay lists as serviced, then scans all domains whose DNS record points at that
        /// relay and notifies only those the first loop did not reach, so a domain matched by both
        /// rules is not notified twice.
        /// </summary>
        private void ChatClient_OnRelayRegistrationFailed(object sender, OzEventArgs<OzP2PRemoteStation> e)
        {
            System.Collections.Generic.List<OzChatDomain> processedDomains = new System.Collections.Generic.List<OzChatDomain>();

            foreach (var item in e.Item.ServicedDomainsCopy)
            {
                // A prefix test, so a name such as "localhost2" is skipped as well.
                if (!item.StartsWith("localhost"))
                {
                    OzChatDomain domain = this[item];
                    // Serviced names that this manager does not hold are ignored.
                    if (domain == null)
                    {
                        continue;
                    }

                    domain.HandleRelayConnectionLost();
                    processedDomains.Add(domain);
                }
            }

            foreach (var item in Select().Query())
            {
                if (item.DNSRecord.RelayStationID != e.Item.StationID)
                {
                    continue;
                }

                if (!processedDomains.Contains(item))
                {
                    item.HandleRelayConnectionLost();
                }
            }
        }

        /// <summary>
        /// Runs on the caller's thread and notifies every domain whose DNS record names the given
        /// relay, with no check of the relay's discovery state.
        /// </summary>
        public void HandleRelayRegistration_SubmitFailed(string relayStationID)
        {
            foreach (var domain in Select().Query())
            {
                if (domain.DNSRecord.RelayStationID != relayStationID)
                {
                    continue;
                }

                domain.HandleRelayConnectionLost();
            }
        }

        /// <remarks>Might throw an exception</remarks>
        private void Instance_OnRelayConnectionLost(object sender, OzEventArgs<string> e)
        {
            OzLogger.Log(OzLinkManager_Combined.Instance.M.LogSource, LogLevel.Info, "[Chat domain manager] Relay connection lost: " + e.Item);

            string relayStationID = e.Item;
            ConnectionLost(relayStationID);
        }

        private void ConnectionLost(string stationID)
        {
            // The domain scan runs as a job on _myThread, not on the thread that raised the relay
            // event.
            _myThread.RunJobSync("OzChatDomainManager/ConnectionLost", () => MyConnectionLost(stationID));
        }

        /// <summary>
        /// The relay lookup does not depend on the domain, so when the relay is unknown or still in
        /// discovery the first matching domain ends the method and no domain is notified for this
        /// event.
        /// </summary>
        private void MyConnectionLost(string stationID)
        {
            foreach (var domain in Select().Query())
            {
                if (domain.DNSRecord.RelayStationID != stationID)
                {
                    continue;
                }

                var relay = OzP2PRemoteStationManager.Instance.FindStation(stationID);
                if (relay == null)
                {
                    return;
                }

                if (relay.IsDiscoveryInProgress)
                {
                    return;
                }

                OzLogger.Log(OzLinkManager_Combined.Instance.M.LogSource, LogLevel.Info, "[Chat domain manager] Relay connection lost... Notifying domain: " + domain.DomainName);
                domain.HandleRelayConnectionLost();
            }
        }

        /// <summary>
        /// Adds the built-in localhost domain only when no item is named "localhost", so repeated
        /// calls leave a single entry.
        /// </summary>
        private void CreateLocalhostDomain()
        {
            if (Select().Where(x => x.Name == "localhost").Length > 0)
            {
                return;
            }

            Add(new OzChatDomainLocalhost());
        }

        /// <summary>
        /// Treats the event's string as a domain name and deletes that domain on the thread module;
        /// a null or empty name is ignored.
        /// </summary>
        private void Instance_OnRelayRemovedRequested(object sender, OzEventArgs<string> e)
        {
            if (string.IsNullOrEmpty(e.Item))
            {
                return;
            }

            _myThread.RunJobSync("OzP2PDomMan/OnRelayRemovedRequested", () => MyDelDomain(e.Item));
        }

        private void ConnectedRemoteStations_OnP2PStationRenamed(object sender, OzP2PStationsRenamedArgs e)
        {
            ConnectionRenamed(e);
        }

        private void ConnectionRenamed(OzP2PStationsRenamedArgs e)
        {
            _myThread.RunJobSync("OzP2PDomMan/ConnectionRenamed", () => MyConnectionRenamed(e));
        }

        /// <summary>
        /// Replaces the old station ID with the new one in each domain's DNS record so later relay
        /// matches by ID still find the domain; domains without a DNS record are skipped.
        /// </summary>
        private void MyConnectionRenamed(OzP2PStationsRenamedArgs e)
        {
            foreach (var domain in Select().Query())
            {
                if (domain.DNSRecord == null)
                {
                    continue;
                }

                domain.DNSRecord.UpdateRelayStationID(e.OldStationID, e.NewStationID);
            }
        }

        private void ChatClient_OnRelayRegistrationSuccess(object sender, OzEventArgs<OzP2PRemoteStation> e)
        {
            OzLogger.Log(OzLinkManager_Combined.Instance.M.LogSource, LogLevel.Info, "[Chat domain manager] Relay registration success: " + e.Item.StationID);

            string relayStationID = e.Item.StationID;
            ConnectionEstablished(relayStationID);
        }

        public void ConnectionEstablished(string relayStationID)
        {
            _myThread.RunJobSync("OzP2PDomMan/ConnectionEstablished", () => MyRelayConnectionEstablished(relayStationID));
        }

        /// <summary>
        /// A domain is notified when its DNS record lists this relay or the relay reports servicing
        /// it; localhost is never notified. Example: relay R services "a.com" and "b.com" has a DNS
        /// record naming R, so both get handleRelayConnectionEstablished. An unknown relay ID
        /// notifies nobody.
        /// </summary>
        public void MyRelayConnectionEstablished(string relayStationID)
        {
            var relay = OzP2PRemoteStationManager.Instance.FindStation(relayStationID);
            if (relay == null)
            {
                return;
            }

            foreach (var domain in Select().Query())
            {
                if (!domain.DNSRecord.HasRelayStationID(relayStationID) && !relay.ServicedDomainsCopy.Contains(domain.DomainName))
                {
                    continue;
                }

                if (domain.DomainName == "localhost")
                {
                    continue;
                }

                OzLogger.Log(OzLinkManager_Combined.Instance.M.LogSource, LogLevel.Info, "[Chat domain manager] Relay registration success... Notifying domain: " + domain.DomainName);
                domain.handleRelayConnectionEstablished(relay);
            }
        }

        public void DomainControllerAvailabilityUpdate(OzPDU_U2U_DomainControllerAvailability pdu)
        {
            _myThread.RunJobSync("OzChatDomainManager/DirectoryServerAvailabilityUpdate", () => MyDomainControllerAvailabilityUpdate(pdu));
        }

        /// <summary>
        /// Unknown domains in the PDU are ignored. A connection state of 0 raises the
        /// controller-lost path, which also raises OnDomainConnectionLost; any other value raises
        /// OnDomainConnectionEstablished.
        /// </summary>
        public void MyDomainControllerAvailabilityUpdate(OzPDU_U2U_DomainControllerAvailability pdu)
        {
            OzChatDomain domain = this[pdu.Domain];

            if (domain == null)
            {
                return;
            }

            if (pdu.GetConnectionState() == 0)
            {
                CallOnDomainControllerConnectionLost(domain.DomainName, "The domain controller is not connected to the relay");
            }
            else
            {
                CallOnDomainConnection_Established(domain.DomainName);
            }
        }

        public void DelDomain(string domainName)
        {
            _myThread.RunJobSync("OzP2PDomMan/DelDomain", () => MyDelDomain(domainName));
        }

        /// <summary>
        /// Unknown names are ignored. The loss event is raised before Remove, so while listeners
        /// handle it the manager still contains the domain.
        /// </summary>
        private void MyDelDomain(string domainName)
        {
            if (!ContainsKey(domainName))
            {
                return;
            }

            CallOnDomainConnection_Lost(domainName, "The domain " + domainName + " was deleted");

            Remove(domainName, true);
        }

        /// <summary>
        /// Relay connections are cleaned up before the base class handles the deletion.
        /// </summary>
        protected override void CallOnItemDeleted(OzChatDomain item, bool raiseEvent = true)
        {
            OzRelayLinkManager.Instance.CleanupRelayConnections();
            base.CallOnItemDeleted(item, raiseEvent);
        }

        /// <summary>
        /// Creates a new instance for the given domain_name if the DomainManager doesn't contains it.
        /// </summary>
        public void AddDomain(string domainName)
        {
            _myThread.RunJobSync("OzP2PDomMan/AddDomain", () => MyAddDomain(domainName));
        }

        /// <summary>
        /// A known name returns the existing domain unchanged. For a new one the DNS lookup is
        /// requested before Add; AddDomain discards the returned domain.
        /// </summary>
        private OzChatDomain MyAddDomain(string domainName)
        {
            if (ContainsKey(domainName))
            {
                return this[domainName];
            }

            OzChatDomain domain = new OzChatDomain(domainName);

            OzChatDNSClient.Instance.LookupDNSRecord(domainName, true);
            Add(domain);
            return domain;
        }

        /// <summary>
        /// Asks the relay manager to set up connections for a one-element list holding just the new
        /// domain's name, then lets the base class continue.
        /// </summary>
        protected override void CallOnItemAdded(OzChatDomain item)
        {
            System.Collections.Generic.List<string> domainList = new System.Collections.Generic.List<string>();
            domainList.Add(item.DomainName);

            OzRelayManager.Instance.SetupRelayConnectionsForDomains(domainList);

            base.CallOnItemAdded(item);
        }

        /// <summary>
        /// Ready only when the domain exists and its RelayRegistrationOn value equals 1; any other
        /// value, or an unknown name, gives false.
        /// </summary>
        public bool IsDomainConnectionReady(string domain)
        {
            if (!ContainsKey(domain))
            {
                return false;
            }

            return this[domain].RelayRegistrationOn == 1;
        }

        /// <summary>
        /// Determines if the client session object can be be registered
        /// to the domain controller (aka does it have a connection to
        /// the Domain Controller (DC)).
        ///
        /// Note that the DC is not necessarily created in P2P network, e.g. if
        /// it is running in local Ethernet network.
        /// </summary>
        public bool Connect(string domain)
        {
            if (!ContainsKey(domain))
            {
                // Note: AddDomain will trigger a DNS query, this async DNS query will re-submit the client registration,
                // so we do not set any wait flags here.
                AddDomain(domain);
                return false;
            }

            // Known domain: the result depends on its relay registration state and controller
            // availability.
            return IsDomainConnectionConnected_SetupIfNot(domain);
        }

        /// <summary>
        /// Runs three checks in this order; the first that returns true ends the attempt with
        /// false, and the domain counts as connected only when none applies. The first two postpone
        /// the login, the third rejects it and raises a loss event.
        /// </summary>
        private bool IsDomainConnectionConnected_SetupIfNot(string domain)
        {
            OzChatDomain dom = this[domain];

            if (postponeLoginCreateRelayConnectionFirst(dom))
            {
                return false;
            }

            if (postponeLoginRelayRegistrationIsInProgress(dom))
            {
                return false;
            }

            if (rejectLoginDomainControllerNotAvailable(dom))
            {
                return false;
            }

            return true;
        }

        private bool postponeLoginCreateRelayConnectionFirst(OzChatDomain dom)
        {
            if (dom.RelayRegistrationState == OzRegistrationType.Unregistered)
            {
                return false;
            }

            OzLogger.Log(OzFeatureP2P.Instance.M.LogSource, LogLevel.Warn, "No relay connection yet for domain " + dom.DomainName);

            // Postponing also starts a relay connection request for the domain, so a later retry
            // can proceed.
            dom.RequestRelayConnection();
            return true;
        }

        private bool postponeLoginRelayRegistrationIsInProgress(OzChatDomain dom)
        {
            if (dom.RelayRegistrationState != OzRegistrationType.Registering)
            {
                return false;
            }

            OzLogger.Log(OzFeatureP2P.Instance.M.LogSource, LogLevel.Warn, "The relay link or the domain controller connection is currently being created for domain " + dom.DomainName + ". Please wait.");
            return true;
        }

        /// <summary>
        /// A rejection raises OnDomainConnectionLost with the reason text, so listeners learn why
        /// the login did not go ahead.
        /// </summary>
        private bool rejectLoginDomainControllerNotAvailable(OzChatDomain dom)
        {
            if (dom.DomainAvailableAtRelay)
            {
                return false;
            }

            OzLogger.Log(OzFeatureP2P.Instance.M.LogSource, LogLevel.Warn, "The relay connection is OK, but the domain controller is not connected to it. Domain " + dom.DomainName + ".");

            string msg = "The domain controller is temporarily not connected to the relay " + dom.DomainName + ".";

            CallOnDomainConnection_Lost(dom.DomainName, msg);

            return true;
        }

        /// <remarks>Might throw an exception</remarks>
        public void Start()
        {
            // Without the station link availability object nothing is subscribed and the thread is
            // not started; Stop keeps the same guard.
            if (OzFeatureP2P.S2S_LinkAvailability == null)
            {
                OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Debug, "Cannot start chat domain manager. P2P transport layer is not enabled");
                return;
            }

            OzChatClient.Instance.OnRelayRegistrationSuccess += ChatClient_OnRelayRegistrationSuccess;
            OzChatClient.Instance.OnRelayRegistrationFailed += ChatClient_OnRelayRegistrationFailed;

            OzRelayManager.Instance.OnHomeRelayRemoved += Instance_OnRelayRemovedRequested;
            OzRelayManager.Instance.OnRelayConnectionLost += Instance_OnRelayConnectionLost;

            OzFeatureP2P.S2S_LinkAvailability.OnStationRenamed += ConnectedRemoteStations_OnP2PStationRenamed;

            // The thread module is started after all handlers are attached.
            _myThread.Start(ThreadPriority.Normal);
        }

        /// <remarks>Might throw an exception</remarks>
        public void Stop()
        {
            if (OzFeatureP2P.S2S_LinkAvailability == null)
            {
                OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Debug, "Cannot stop chat domain manager. P2P transport layer is not enabled");
                return;
            }

            OzRelayManager.Instance.OnRelayConnectionLost -= Instance_OnRelayConnectionLost;

            OzChatClient.Instance.OnRelayRegistrationSuccess -= ChatClient_OnRelayRegistrationSuccess;
            OzChatClient.Instance.OnRelayRegistrationFailed -= ChatClient_OnRelayRegistrationFailed;

            OzRelayManager.Instance.OnHomeRelayRemoved -= Instance_OnRelayRemovedRequested;

            OzFeatureP2P.S2S_LinkAvailability.OnStationRenamed -= ConnectedRemoteStations_OnP2PStationRenamed;
            // Only a stop request; the thread module itself is disposed in SafeDispose.
            _myThread.RequestStop();
        }

        #region Event Calls

        public void CallOnDomainConnection_Established(string domain)
        {
            Ozeki.OzEventArgsExtension.Raise(OnDomainConnectionEstablished, this, new OzEventArgs<string>(domain));
        }

        public void CallOnDomainConnection_Lost(string domain, string errorMessage)
        {
            Ozeki.OzEventArgsExtension.Raise(OnDomainConnectionLost, this, new OzEventArgs<string, string>(domain, errorMessage));
        }

        /// <summary>
        /// Both controller failure paths raise the general OnDomainConnectionLost first, so its
        /// listeners see every loss, then the specific event that carries only the domain name.
        /// </summary>
        public void CallOnDomainControllerRegistrationFailed(string domain, string errorMessage)
        {
            CallOnDomainConnection_Lost(domain, errorMessage);
            Ozeki.OzEventArgsExtension.Raise(OnDomainControllerRegistrationFailed, this, new OzEventArgs<string>(domain));
        }

        public void CallOnDomainControllerRegistrationSuccess(OzChatDomain domain)
        {
            Ozeki.OzEventArgsExtension.Raise(OnDomainControllerRegistrationSuccess, this, new OzEventArgs<OzChatDomain>(domain));
        }

        public void CallOnDomainControllerConnectionLost(string domain, string errorMessage)
        {
            CallOnDomainConnection_Lost(domain, errorMessage);
            Ozeki.OzEventArgsExtension.Raise(OnDomainControllerConnectionLost, this, new OzEventArgs<string>(domain));
        }

        #endregion Event Calls

        #region init/deinit

        /// <summary>
        /// Each access takes the lock, and the instance is created on the first one.
        /// </summary>
        public static OzChatDomainManager Instance
        {
            get
            {
                lock (_sync)
                {
                    if (_instance == null)
                    {
                        _instance = new OzChatDomainManager();
                    }

                    return _instance;
                }
            }
        }

        /// <summary>
        /// Registers as the default manager for OzChatDomain, creates the thread module without
        /// starting it, makes the list persistent under the P2P/P2P_Domains/Domain path, then
        /// ensures the localhost domain exists.
        /// </summary>
        private OzChatDomainManager()
        {
            Name = "Domain manager";

            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzChatDomain), this, true);

            createMyThread();
            MakePersistent(new string[] { "P2P", "P2P_Domains", "Domain" });

            CreateLocalhostDomain();
        }

        /// <summary>
        /// Stop runs first to detach the handlers, then the thread module is disposed, then the
        /// base class cleans up. When the station link object is null Stop only logs and returns.
        /// </summary>
        protected override void SafeDispose()
        {
            Stop();

            disposeMyThread();

            base.SafeDispose();
        }

        private void createMyThread()
        {
            _myThread = new OzThreadModule("DomainManger");
        }

        /// <summary>
        /// The field is cleared after disposal, so a second call finds null and does nothing.
        /// </summary>
        private void disposeMyThread()
        {
            if (_myThread == null)
            {
                return;
            }

            _myThread.Dispose();
            _myThread = null;
        }
        #endregion init/deinit
    }
}
