/*
 * Keeps relay links in step with the local station, the friend list and the registered chat
 * domains. Start subscribes to relay and friend events and, in TCP-based mode only, gathers relays
 * for the home station, friend stations, friend domains and every domain to access. It merges them
 * without duplicates, asks the relay manager to link them, then signals Started. After that, an
 * added friend gets links for its station or domain, a deleted friend triggers a recompute and
 * cleanup, and a lost relay marks the affected friends disconnected. Stop unsubscribes and
 * destroys every relay connection.
 */
using Ozeki;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    [OzA_NiceTypeName("Relay link manager")]
    [OzA_Icon("network_connections.png")]
    [OzA_Description("This item is responsible for maintaining links to relays.")]
    public class OzRelayLinkManager
    {
        private const bool LogRelaySetupMessages = false;
        /// <summary>
        /// This field holds the log sources that are passed together to OzLogger.Log. setupLogging
        /// fills it from the relay manager and the combined link manager.
        /// </summary>
        private OzLogSource[] LogSource;
        private static readonly object sync = new object();

        #region Singleton stuff
        private static OzRelayLinkManager _instance;

        public static OzRelayLinkManager Instance
        {
            get
            {
                // Reading Instance creates the manager on first use, so it never returns null.
                // IsCreated lets callers check without creating it.
                CreateInstance();
                return _instance;
            }
        }

        public static void CreateInstance()
        {
            // This is the unlocked fast path. The check is repeated inside the lock so that two
            // threads racing on first access create only one instance.
            if (_instance != null)
                return;

            lock (sync)
            {
                if (_instance == null)
                    _instance = new OzRelayLinkManager();
            }
        }

        public static bool IsCreated
        {
            get
            {
                return _instance != null;
            }
        }

        private OzRelayLinkManager()
        {
            // The event starts unsignalled and is set at the end of Start. Stop does not reset it.
            Started = new System.Threading.ManualResetEvent(false);
            // setupLogging reads OzRelayManager.Instance, so constructing this manager also
            // reaches that singleton.
            setupLogging();
        }

        #endregion

        public System.Threading.ManualResetEvent Started;

		private void connectToRelays()
		{
            // In any mode other than TCP-based, no links are made here. Start still subscribes to
            // events and sets Started.
            if (OzFeatureP2PTransport.Config.OperationMode != OzChatNetworkMode.TcpBased)
            {
                return;
            }

            List<OzP2PRemoteStation> myHomeRelays;
            connectToRelays_MyHome(out myHomeRelays);

            List<OzP2PRemoteStation> relaysForFriends;
            connectToRelays_Friends(out relaysForFriends);

            List<OzP2PRemoteStation> relaysForDomains;
            connectToRelays_Domains(out relaysForDomains);

            // The three lists are merged in the order home, friends, domains, and any station
            // already present by List.Contains is skipped. For example, a relay found both for a
            // friend station and for a friend domain is passed on only once.
            List<OzP2PRemoteStation> combinedRelays = new List<OzP2PRemoteStation>();
            foreach (OzP2PRemoteStation station in myHomeRelays)
            {
                if (!combinedRelays.Contains(station))
                    combinedRelays.Add(station);
            }
            foreach (OzP2PRemoteStation station in relaysForFriends)
            {
                if (!combinedRelays.Contains(station))
                    combinedRelays.Add(station);
            }
            foreach (OzP2PRemoteStation station in relaysForDomains)
            {
                if (!combinedRelays.Contains(station))
                    combinedRelays.Add(station);
            }
            OzRelayManager.Instance.CreateLinksToRelays("Relay link manager: system startup", combinedRelays);
        }

        private void connectToRelays_Domains(out List<OzP2PRemoteStation> relays)
        {
            relays = new List<OzP2PRemoteStation>();

            // domainsToAccess covers friend domains and registered chat domains, but not
            // localhost. If there are none, the output list stays empty.
            List<string> domains = domainsToAccess();
            if (domains.Count == 0)
                return;

            foreach (string domain in domains)
            {
                List<OzP2PRemoteStation> relaysForDomain = OzRelayManager.Instance.LookupRelaysForDomain(domain);
                // A null lookup result is treated as a domain with no relays.
                if (relaysForDomain != null)
                {
                    foreach (OzP2PRemoteStation relay in relaysForDomain)
                    {
                        if (!relays.Contains(relay))
                            relays.Add(relay);
                    }
                }
            }
        }

        private List<string> domainsToAccess()
        {
            // Friend domains come first, and registered domains not already listed are appended;
            // for example, friends on a and b with registered b and c give a, b, c.
            List<string> friendDomains = friendDomainsToAccess();
            List<string> registeredDomains = registeredDomainsToAccess();
            return combinedDomains(friendDomains, registeredDomains);
        }

        private List<string> friendDomainsToAccess()
        {
            List<string> friendDomains = new List<string>();
            
            var myFriends = OzFriendManagerOfClient.Instance.Select().Query();
            foreach (OzFriend friend in myFriends)
            {
                string fdomain = friend.Domain;
                // Friends on localhost are reached by station ID instead, as in
                // getStationsToAccess_BasedOnFriendList, so they are left out here.
                if (fdomain == "localhost")
                    continue;
                if (!friendDomains.Contains(fdomain))
                    friendDomains.Add(fdomain);
            }
            return friendDomains;
        }

        private List<string> registeredDomainsToAccess()
        {
            List<string> registeredDomains = new List<string>();

            var chatDomains = OzChatDomainManager.Instance.Select().Query();
            foreach (OzChatDomain chatDomain in chatDomains)
            {
                string regdom = chatDomain.DomainName;
                // Registered domains named localhost are skipped for the same reason, and each
                // remaining name is listed once.
                if (regdom == "localhost")
                    continue;
                if (!registeredDomains.Contains(regdom))
                    registeredDomains.Add(regdom);
            }

            return registeredDomains;
        }

        private List<string> combinedDomains(List<string> friendDomains, List<string> registeredDomains)
        {
            List<string> combinedDomains = new List<string>();
            combinedDomains.AddRange(friendDomains);
            foreach (string regdom in registeredDomains)
            {
                // Both inputs already have no duplicates of their own, so only duplicates across
                // the two lists need checking here.
                if (!combinedDomains.Contains(regdom))
                    combinedDomains.Add(regdom);
            }
            return combinedDomains;
        }

        private void setupLogging()
        {
            this.LogSource = new OzLogSource[] { OzRelayManager.Instance.M.LogSource, OzLinkManager_Combined.Instance.LogSource };
        }

        private void logStationRelay(string stationID)
        {
        }

        private void logDomainRelay(string domain)
        {
        }

        /// <summary>
        /// When a relay link comes up, this sends a station registration request through the chat
        /// client. The request carries the connected station's ID, public key and network endpoint
        /// from the event.
        /// </summary>
        private void handleRelayConnectionEstablished(object sender, OzEventArgs<OzP2PRemoteStation> e)
        {
            string publicKey = e.Item.PublicKey;
            string stationId = e.Item.StationID;
            OzChatClient.Instance.SendStationRegistrationInRelayRequest(stationId, publicKey, e.Item.NetworkEndpoint);
        }

        private void Instance_OnRelayConnectionLost(object sender, OzEventArgs<string> e)
        {
            // e.Item is a relay station ID. FindStation must return a station for it, because the
            // result is used without a null check.
            string serviced = e.Item;
            {
                OzP2PRemoteStation station = OzP2PRemoteStationManager.Instance.FindStation(serviced);
                foreach (string domain in station.ServicedDomainsCopy)
                {
                    // Serviced entries come in two forms: localhost@<station> stands for one
                    // station, and any other entry stands for a whole domain.
                    if (domain.StartsWith("localhost@"))
                    {
                        // Stripping the prefix leaves the station ID; for example, localhost@ABC
                        // gives ABC.
                        string servicedStation = domain.Substring("localhost@".Length);
                        relayConnectionLostForStation_updateAssociatedFriendAvailabilites(servicedStation);
                    }
                    else
                    {
                        relayConnectionLostForDomain_updateAssociatedFriendAvailabilites(domain);
                    }
                }
            }
        }

        private void relayConnectionLostForStation_updateAssociatedFriendAvailabilites(string servicedStationID)
        {
            // Only localhost friends with a matching station ID are affected. Each of their
            // availabilities is set to disconnected and written back, and the added and changed
            // flags from the update are ignored.
            var query = OzFriendManagerOfClient.Instance.Select().Where(x => x.StationID == servicedStationID && x.Domain == "localhost").Query();
            foreach (OzFriend fAny in query)
            {
                //can't loose availability towards my self...
                if (fAny.StationID == OzFeatureMyComputer.StationID)
                    continue;

                List<OzAvailability> availabilities = OzAvailabilityManagerOfClient.Instance.GetAvailability(fAny);
                foreach (OzAvailability a in availabilities)
                {
                    a.SetDisconnected();
                    bool added, changed;
                    OzAvailabilityManagerOfClient.Instance.UpdateAvailability(a, out added, out changed);
                }
            }
        }

        private void relayConnectionLostForDomain_updateAssociatedFriendAvailabilites(string domain)
        {
            // This works like the station variant, but it matches every friend in the lost domain,
            // whatever the station.
            var query = OzFriendManagerOfClient.Instance.Select().Where(x => x.Domain == domain).Query();
            foreach (OzFriend fAny in query)
            {
                //can't loose availability towards my self...
                if (fAny.StationID == OzFeatureMyComputer.StationID)
                    continue;

                List<OzAvailability> availabilities = OzAvailabilityManagerOfClient.Instance.GetAvailability(fAny);
                foreach (OzAvailability a in availabilities)
                {
                    a.SetDisconnected();
                    bool added, changed;
                    OzAvailabilityManagerOfClient.Instance.UpdateAvailability(a, out added, out changed);
                }
            }
        }

        private void subscribeForFriendEvents()
        {
            // Each handler added here is removed by the matching -= in
            // unsubscribeFromFriendEvents, with the same method groups.
            OzFriendManagerOfClient.Instance.OnItemAdded += Fiend_OnItemAdded_CreateRelayLink;
            OzFriendManagerOfClient.Instance.OnItemDeleted += Friend_OnItemDeleted;
        }

        private void unsubscribeFromFriendEvents()
        {
            OzFriendManagerOfClient.Instance.OnItemAdded -= Fiend_OnItemAdded_CreateRelayLink;
            OzFriendManagerOfClient.Instance.OnItemDeleted -= Friend_OnItemDeleted;
        }

        private void Fiend_OnItemAdded_CreateRelayLink(object sender, OzEventArgs<OzFriend> e)
        {
            OzFriend friend = e.Item;
            if (OzChatAccountManager.Instance.FindChatAccount(friend.ConnectionID) != null)
            {
                //if we already have a chat account for this friend, then the friend is in fact a friend of account, and thus... 
                //...is a local man, and thus... 
                //...we don't need the relays for it.
                return;
            }

            string friendDomain = friend.Domain;
            // Friends on localhost are reached through their station's relay, and all other
            // friends through their domain's relays.
            if (friendDomain == "localhost")
            {
                string friendStation = friend.StationID;
                connectToUnknownFriendStation(friendStation);
            }
            else
            {
                connectToUnknownFriendDomain(friendDomain);
            }
        }

        private void connectToUnknownFriendStation(string station)
        {
            List<OzP2PRemoteStation> relays;
            bool found;
            string stationPermFQID;
            // This first lookup only decides whether any relay is known for the station. Its
            // relays output is overwritten by LookupRelaysForStations, and that second result is
            // what gets linked.
            OzRelayManager.Instance.LookupRelay("localhost", station, out relays, out found, out stationPermFQID);
            if (!found)
                return;

            List<string> friendStations = new List<string>();
            friendStations.Add(station);
            OzRelayManager.Instance.LookupRelaysForStations(friendStations, out relays);
            OzRelayManager.Instance.CreateLinksToRelays("New friend station setup", relays);
        }

        private void connectToUnknownFriendDomain(string domain)
        {
            List<OzP2PRemoteStation> relays;
            bool found;
            string sPermId;
            // The lookup is by domain with an empty station ID. If nothing is found, no connection
            // is attempted, and otherwise setup is handed to SetupRelayConnectionsForDomains.
            OzRelayManager.Instance.LookupRelay(domain, "", out relays, out found, out sPermId);
            if (!found)
                return;

            List<string> friendDomains = new List<string>();
            friendDomains.Add(domain);
            OzRelayManager.Instance.SetupRelayConnectionsForDomains(friendDomains);
        }

        private void Friend_OnItemDeleted(object sender, OzEventArgs<OzFriend> e)
        {
            // Any deletion recomputes the full set of required relays instead of removing only the
            // deleted friend's relays.
            CleanupRelayConnections();
        }

        public void CleanupRelayConnections()
        {
            // The relay station IDs that are still needed are passed to CleanupOutgoing as the
            // list to keep.
            List<string> relaysToKeep = getRequiredRelayStationIDs();
            OzRelayManager.Instance.CleanupOutgoing(relaysToKeep);
        }

        private List<string> getRequiredRelayStationIDs()
        {
            // getRelaysForStations appends to this domains list the domains of friend stations
            // that have one. It must run before getRelaysForDomains so that those domains are
            // resolved too.
            List<string> domains = domainsToAccess();


            List<string> friendStations;
            List<string> friendDomains;
            getStationsToAccess_BasedOnFriendList(out friendStations, out friendDomains);
            List<string> relayDomains = getRelaysForStations(friendStations, domains);

            List<string> resultDomains = getRelaysForDomains(domains);
            // Station relay IDs are appended after domain relay IDs, and duplicates are skipped.
            foreach (string relayDomain in relayDomains)
            {
                if (resultDomains.Contains(relayDomain))
                    continue;
                resultDomains.Add(relayDomain);
            }
            return resultDomains;
        }


        private List<string> getRelaysForDomains(List<string> domains)
        {
            List<string> relays = new List<string>();
            foreach (string domain in domains)
            {
                // A domain with no DNS record adds nothing. Each record adds its RelayStationID at
                // most once.
                var dnsRecord = OzChatDNSClient.Instance.LookupDNSRecord(domain, true);
                if (dnsRecord == null)
                    continue;

                string relayForDomain = dnsRecord.RelayStationID;
                if (relays.Contains(relayForDomain))
                    continue;
                relays.Add(relayForDomain);
            }
            return relays;
        }

        private List<string> getRelaysForStations(List<string> stations, List<string> domains)
        {
            List<string> relays = new List<string>();
            foreach (string station in stations)
            {
                // Stations are looked up under the localhost@ form, which is the same form that
                // Instance_OnRelayConnectionLost parses from serviced domains.
                var dnsRecord = OzChatDNSClient.Instance.LookupDNSRecord("localhost@" + station, true);
                if (dnsRecord == null)
                    continue;

                // If a station's record names a domain, that domain is added to the caller's list
                // instead of a relay ID being added. For example, station S with domain d adds d
                // to domains and nothing to relays, and only records without a domain give a relay
                // ID.
                if (!string.IsNullOrEmpty(dnsRecord.Domain))
                {
                    if (!domains.Contains(dnsRecord.Domain))
                        domains.Add(dnsRecord.Domain);
                }
                else
                {
                    string relayForStation = dnsRecord.RelayStationID;
                    if (relays.Contains(relayForStation))
                        continue;
                    relays.Add(relayForStation);
                }
            }
            return relays;
        }

        private void disconnectAllRelays()
        {
            OzRelayManager.Instance.DestroyAllRelayConnections();
        }

        private void connectToRelays_MyHome(out List<OzP2PRemoteStation> relays)
        {
            relays = new List<OzP2PRemoteStation>();

            // When the home relay is disabled, the home list stays empty and no station is marked
            // as home relay.
            if (OzRelayManager.Instance.IsHomeRelayDisabled)
            {
                return;
            }

            OzLogger.Log(LogSource, LogLevel.Debug, "[RelaySetup] Connecting to my Home relay. My station is " + OzFeatureMyComputer.StationID);
            logStationRelay(OzFeatureMyComputer.StationID);
            List<string> ownHomeRelayID = new List<string>();
            ownHomeRelayID.Add(OzFeatureMyComputer.StationID);
            // The own station ID is looked up just like a friend station. Each relay found is
            // marked as the home relay on the remote-station record for its ID.
            OzRelayManager.Instance.LookupRelaysForStations(ownHomeRelayID, out relays);
            foreach (OzP2PRemoteStation relay in relays)
            {
                var relayStation = OzP2PRemoteStationManager.Instance.FindOrCreateRemoteStation(relay.StationID);
                relayStation.IsMyHomeRelay = true;
            }
        }

        #region Start/stop
        public void Start()
        {
            // Subscribing before connecting means that relay and friend events raised while
            // connectToRelays runs already reach the handlers.
            subscribeForRelayEvents();
            subscribeForFriendEvents();
            connectToRelays();
            // Started is set only after the first connect pass returns, so code waiting on it runs
            // after the initial links have been requested.
            Started.Set();
        }

        public void Stop()
        {
            unsubscribeFromRelayEvents();
            unsubscribeFromFriendEvents();
            // The handlers are removed before every relay connection is destroyed, so losses
            // raised after unsubscribing do not reach Instance_OnRelayConnectionLost.
            disconnectAllRelays();
        }

        private void connectToRelays_Friends(out List<OzP2PRemoteStation> relays)
        {
            List<string> friendStations;
            List<string> friendDomains;
            // Friends are split into local stations and remote domains. The station relays and
            // domain relays are then merged without duplicates.
            getStationsToAccess_BasedOnFriendList(out friendStations, out friendDomains);
            List<OzP2PRemoteStation> relaysForFriendStations;
            connectToFriendStationRelays(friendStations, out relaysForFriendStations);
            List<OzP2PRemoteStation> relaysForFriendDomains;
            connectToFriendDomainRelays(friendDomains, out relaysForFriendDomains);

            relays = new List<OzP2PRemoteStation>();
            foreach (OzP2PRemoteStation relay in relaysForFriendStations)
            {
                if (!relays.Contains((relay)))
                    relays.Add(relay);
            }
            foreach (OzP2PRemoteStation relay in relaysForFriendDomains)
            {
                if (!relays.Contains((relay)))
                    relays.Add(relay);
            }
        }

        private void connectToFriendStationRelays(List<string> friendStations, out List<OzP2PRemoteStation> relays)
        {
            relays = new List<OzP2PRemoteStation>();
            if (friendStations.Count == 0)
                return;

            // A disabled home relay also skips the lookup of friend station relays, not only the
            // own home relay.
            if (OzRelayManager.Instance.IsHomeRelayDisabled)
            {
                return;
            }

            OzRelayManager.Instance.LookupRelaysForStations(friendStations, out relays);
        }

        private void connectToFriendDomainRelays(List<string> friendDomains, out List<OzP2PRemoteStation> relays)
        {
            relays = new List<OzP2PRemoteStation>();
            if (friendDomains.Count == 0)
                return;

            foreach (string domain in friendDomains)
            {
                List<OzP2PRemoteStation> domainRelays = OzRelayManager.Instance.LookupRelaysForDomain(domain);
                if (domainRelays != null)
                {
                    foreach (OzP2PRemoteStation relay in domainRelays)
                    {
                        if (!relays.Contains(relay))
                            relays.Add(relay);
                    }
                }
            }
        }

        private void getStationsToAccess_BasedOnFriendList(out List<string> friendStations, out List<string> friendDomains)
        {
            friendStations = new List<string>();
            friendDomains = new List<string>();
            var friendList = OzFriendManagerOfClient.Instance.Select().Query();
            foreach (OzFriend friend in friendList)
            {
                    string fDomain = friend.Domain;
                    // Friends with a null or empty domain are ignored. Localhost friends give
                    // their station ID, except for the local station itself, and all other friends
                    // give their domain, each listed once.
                    if (!string.IsNullOrEmpty(fDomain))
                    {
                        if (fDomain != "localhost")
                        {
                            if (!friendDomains.Contains(fDomain))
                                friendDomains.Add(fDomain);
                        }
                        else
                        {
                            if (friend.StationID != OzFeatureMyComputer.StationID && !friendStations.Contains(friend.StationID))
                                friendStations.Add(friend.StationID);
                        }
                    }
            }
        }

        #endregion
        #region logging, event handling

        private void subscribeForRelayEvents()
        {
            OzRelayManager.Instance.OnRelayConnectionEstablished_SendStationRegistratino += handleRelayConnectionEstablished;
            OzRelayManager.Instance.OnRelayConnectionLost += Instance_OnRelayConnectionLost;
        }

        private void unsubscribeFromRelayEvents()
        {
            OzRelayManager.Instance.OnRelayConnectionLost -= Instance_OnRelayConnectionLost;
            OzRelayManager.Instance.OnRelayConnectionEstablished_SendStationRegistratino -= handleRelayConnectionEstablished;
        }
        #endregion
    }
}
