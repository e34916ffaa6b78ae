/*
 * Keeps this station's links to relay stations. It finds the relays that serve a domain or a
 * station from three sources: the station store, an in-memory cache, and chat DNS lookups. It then
 * funnels every link request through Master_CreateLinkToRelay onto a dedicated worker thread.
 * Relays that fail or lose their link go onto a keep-alive reconnect list, which a background task
 * works through with growing delays. Config, link, network and DNS events from other subsystems
 * feed into the same path: they drop home relay links, move serviced domains, or request new
 * links. Start must create the worker thread; requests that arrive before it are parked and
 * replayed afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// Singleton reached through Instance. The private constructor only builds locks, tables, the
    /// cache and the log source. No link work happens until Start subscribes to events and starts
    /// the worker thread.
    /// </summary>
    [OzA_NiceTypeName("Relay manager")]
    [OzA_Icon("network_connections.png")]
    [OzA_Description("This subsystem is responsible for maintaining links to relays.")]
    public class OzRelayManager : OzManagedItem
    {
        #region Load config
        /// <summary>
        /// Returns true if home relay is disabled.
        /// </summary>
        public bool IsHomeRelayDisabled
        {
            // The home relay counts as enabled only in TcpBased operation mode; every other mode
            // counts as disabled. When it is disabled, LookupRelay returns an empty result for any
            // lookup that needs a home relay.
            get
            {
                if (OzFeatureP2PTransport.Config.OperationMode == OzChatNetworkMode.TcpBased)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Working with the configuration file
        /// </summary>
        private void loadConfig()
        {
            // Runs in Start before createLinks. A configuration that already disables the home
            // relay marks those stations Removed first, and createLinks only picks stations still
            // wanted as Connected.
            if (IsHomeRelayDisabled)
                RemoveHomeRelayConnection();
        }

        /// <summary>
        /// Subscribing for configuration change
        /// </summary>
        private void subscribeForConfigChange()
        {
            // Paired with unsubscribeFromConfigChange in Stop. Subscribing twice would run the
            // handler twice for each update.
            OzConfigManager.Instance.OnItemUpdated += ConfigManager_OnItemUpdated;
        }

        /// <summary>
        /// Unsubscribing from configuration change
        /// </summary>
        private void unsubscribeFromConfigChange()
        {
            OzConfigManager.Instance.OnItemUpdated -= ConfigManager_OnItemUpdated;
        }

        /// <summary>
        /// Handling configuration change event
        /// </summary>
        private void ConfigManager_OnItemUpdated(object sender, OzEventArgs<OzConf> e)
        {
            // Only updates to the configuration item whose ID is "Chat" are relevant; all other
            // items are ignored.
            if (e.Item.ID != "Chat")
                return;
            // Runs on every Chat update while the mode is not TcpBased. Because
            // RemoveHomeRelayConnection always raises OnHomeRelayRemoved, listeners are notified
            // again on each such update.
            if (IsHomeRelayDisabled)
                RemoveHomeRelayConnection();
        }


        /// <summary>
        /// If the home relay is connected,
        /// it will disconnect.
        /// </summary>
        private void RemoveHomeRelayConnection()
        {
            string homeRelayDomain;
            // The home relay is found through the DNS record for "localhost@" plus this station's
            // own ID. When no record exists, homeRelayDomain stays null.
            string homeRelayID = getHomeRelayID(out homeRelayDomain);
            // Several stored entries can carry the same StationID, so every match is removed, not
            // only the first.
            IEnumerable<OzP2PRemoteStation> foundRelaysWithHomeID = OzP2PRemoteStationManager.Instance
                .Select()
                .Where(
                    r => r.StationID == homeRelayID
                )
                .Query();
            foreach(OzP2PRemoteStation relay in foundRelaysWithHomeID)
            {
                RemoveRelay(relay);
            }

            // Raised whether or not any station matched. Listeners receive the domain from the DNS
            // record, which is null when no record was found.
            CallOnHomeRelayRemoved(homeRelayDomain);
        }
        /// <summary>
        /// Get home relay ID, based on the DNS.
        /// </summary>
        /// <param name="homeRelayDomain">Result: home relay domain.</param>
        /// <returns>Returns the home relay ID or empty string, if the home relay was not found in the DNS.</returns>
        private string getHomeRelayID(out string homeRelayDomain)
        {
            // Set first so the out value is defined on the not-found path.
            homeRelayDomain = null;

            // The second argument is the same useCache flag that findRelayStationIDBasedOnDNS
            // passes on, so a cached record may be returned here.
            OzChatDNSRecord dnsRec = OzChatDNSClient.Instance.LookupDNSRecord("localhost@" + OzFeatureMyComputer.StationID, true);
            if (dnsRec == null)
            {
                return "";
            }

            // ResultBy of the record is what OnHomeRelayRemoved later reports as the home relay
            // domain.
            homeRelayDomain = dnsRec.ResultBy;
            return dnsRec.RelayStationID;
        }

        /// <summary>
        /// The relay can shut down its connections.
        /// </summary>
        public void RemoveRelay(OzP2PRemoteStation relay)
        {
            // Logged at Warning level to the source named by M.LogSource. CleanupOutgoing has its
            // own copy of this close-and-remove sequence.
            OzLogger.Log(M.LogSource, LogLevel.Warning, "[RelayManager] Removing link to relay, because it is no longer needed: " + relay.StationID);
            // The live link is closed first. The station is then marked Removed and saved, so
            // createLinks, which selects only Connected stations, does not reopen it.
            OzFeatureP2PS2S.S2S_LinkAvailability.CloseLink(relay.StationID, "[RelayManager] This link is no longer needed.");
            relay.DesiredConnectionState = OzConnectionState.Removed;
            OzP2PRemoteStationManager.Instance.UpdateItem(relay);
        }

        /// <summary>
        /// If the home relay was removed because of the configuration file,
        /// this method will raise the event.
        /// </summary>
        public event System.EventHandler<OzEventArgs<string>> OnHomeRelayRemoved;
        /// <summary>
        /// Wraps the home relay domain in OzEventArgs and raises OnHomeRelayRemoved with this
        /// manager as the sender.
        /// </summary>
        private void CallOnHomeRelayRemoved(string homeRelayDomain)
        {
            var e = new OzEventArgs<string>(homeRelayDomain);
            OnHomeRelayRemoved.Raise(this, e);
        }
        #endregion

        #region Relay connection cache
        /// <summary>
        /// The 'relayCache' field is used for faster lookup of
        ///  (domain => relay informations) pairs.
        /// </summary>
        Dictionary<string, List<OzP2PRemoteStation>> relayCache;
        /// <summary>
        /// Relay connection cache. Relay connection cache.
        /// </summary>
        private void createRelayConnectionCache()
        {
            // Keyed by lookup domain, which is either a plain domain or "localhost@<station>"
            // built by determineDomainName. Each value is a list because one domain can be served
            // by several relays. Every access locks the dictionary object itself.
            relayCache = new Dictionary<string, List<OzP2PRemoteStation>>();
        }

        /// <summary>
        /// Add relays to the cache.
        /// </summary>
        /// <param name="domainToLookup">Lookup domain.</param>
        /// <param name="relays">Relay connection information.</param>
        /// <param name="newlyAdded">(out) Relay connection is placed in cache.</param>
        private void addToCache(string domainToLookup, List<OzP2PRemoteStation> relays, out bool newlyAdded)
        {
            // True when at least one relay in the list was new for this domain. Example: two
            // relays where only the second is new yield false, then true, so the out value ends as
            // true.
            newlyAdded = false;
            foreach (OzP2PRemoteStation relay in relays)
            {
                bool newlyAddedForThisRelay = false;
                addToCache(domainToLookup, relay, out newlyAddedForThisRelay);
                newlyAdded = newlyAdded || newlyAddedForThisRelay;
            }
        }

        /// <summary>
        /// Add result of a reverse DNS lookup to the cache.
        /// </summary>
        /// <param name="domainToLookup">Lookup domain.</param>
        /// <param name="relay">Relay connection information.</param>
        /// <param name="newlyAdded">(out) Could this information be placed in cache?</param>
        private void addToCache(string domainToLookup, OzP2PRemoteStation relay, out bool newlyAdded)
        {
            // Duplicates are detected with List.Contains, so it uses the station type's equality.
            // Adding a relay that is already listed leaves the list unchanged and reports false.
            newlyAdded = false;
            // Locking on relayCache itself is the convention shared with getRelaysFromCache and
            // ClearDomainFromCache.
            lock (relayCache)
            {
                if (relayCache.ContainsKey(domainToLookup))
                {
                    List<OzP2PRemoteStation> relaysInCache = relayCache[domainToLookup];
                    if (relaysInCache.Contains(relay))
                        return;

                    newlyAdded = true;
                    relaysInCache.Add(relay);
                }
                else
                {
                    // The first relay seen for a domain creates that domain's entry with a
                    // one-element list.
                    List<OzP2PRemoteStation> relays = new List<OzP2PRemoteStation>() { relay };

                    relayCache.Add(domainToLookup, relays);
                    newlyAdded = true;
                }
            }
        }


        /// <summary>
        /// Query a relay from the cache.
        /// If the relay cannot be found, the result will be null.
        /// </summary>
        /// <param name="domainToLookup">Lookup domain</param>
        /// <returns>Relay connection information</returns>
        private List<OzP2PRemoteStation> getRelaysFromCache(string domainToLookup)
        {
            // A null or empty domain returns a new empty list rather than null. lookupRelays
            // treats that as a cache hit, so it neither queries the store nor DNS.
            if (string.IsNullOrEmpty(domainToLookup))
                return new List<OzP2PRemoteStation>();
            lock (relayCache)
            {
                // Null, as opposed to an empty list, is how lookupRelays recognises a cache miss.
                if (!relayCache.ContainsKey(domainToLookup))
                    return null;
                // The stored list object itself is handed back. Any change a caller makes to it is
                // therefore visible in the cache.
                return relayCache[domainToLookup];
            }
        }

        /// <summary>
        /// Drops the whole entry, so the next lookupRelays for this domain goes back to the station
        /// store and DNS. LookupRelaysForDomain calls this when DNS stops listing a stored relay.
        /// </summary>
        public void ClearDomainFromCache(string domainName)
        {
            lock (relayCache)
            {
                if (!relayCache.ContainsKey(domainName))
                    return;
                relayCache.Remove(domainName);
            }
        }
        #endregion

        #region Relay virgin birth & endpoint handling
        /// <summary>
        /// Request link creation attempts, so the
        /// same request will not be handled twice.
        /// </summary>
        ConcurrentDictionary<string, DateTime> CreateLinkAttempts;

        /// <summary>
        /// Setup link creation attempts.
        /// </summary>
        private void setupCreateLinkAttempts()
        {
            // Maps a relay station ID to the local time of its latest link attempt. Entries are
            // only overwritten, never removed here, so the table grows with each distinct relay
            // ID.
            CreateLinkAttempts = new ConcurrentDictionary<string, DateTime>();
        }

        /// <summary>
        /// Relay connection attempt must not happen very often.
        /// </summary>
        /// <param name="relayStationID">The relay station ID.</param>
        /// <returns>True, if the request happended very shortly after this one. False, if the last attempt was a long time ago.</returns>
        private bool wasRelayConnectionAttemptNotLongAgo(string relayStationID)
        {
            // Every call records now as the latest attempt, whatever it returns. A steady stream
            // of requests less than 5 seconds apart therefore keeps being throttled. Example:
            // attempts at 0 s, 3 s and 9 s return false, true and false, because 9 s is more than
            // 5 seconds after 3 s.
            DateTime now = DateTime.Now;
            // The first attempt for a station is never throttled.
            if (!CreateLinkAttempts.ContainsKey(relayStationID))
            {
                CreateLinkAttempts.AddOrUpdate(relayStationID, now, (key, oldvalue) => now);
                return false;
            }

            DateTime lastTry;
            // If the stored time cannot be read, the call is treated like a first attempt.
            bool success = CreateLinkAttempts.TryGetValue(relayStationID, out lastTry);
            if (!success)
            {
                CreateLinkAttempts.AddOrUpdate(relayStationID, now, (key, oldvalue) => now);
                return false;
            }

            // More than 5 seconds must have passed. An attempt exactly 5 seconds later is not
            // strictly after the limit and still counts as too soon.
            DateTime fiveSecondsAfterTry = lastTry.AddSeconds(5);
            if (fiveSecondsAfterTry < now)
            {
                CreateLinkAttempts.AddOrUpdate(relayStationID, now, (key, oldvalue) => now);
                return false;
            }

            // The attempt is too recent. The time is still refreshed, and true tells
            // master_CreateLinkToRelay_Locked to postpone.
            CreateLinkAttempts.AddOrUpdate(relayStationID, now, (key, oldvalue) => now);
            return true;
        }

        /// <summary>
        /// Create a link to the specified relay.
        /// </summary>
        /// <param name="relay"></param>
        /// <returns></returns>
        private bool createLinkToRelay_Localhost(OzP2PRemoteStation relay)
        {
            // True means no network link should be opened. Either the relay is this station
            // itself, or its endpoint is loopback and stays loopback after a DNS refresh. The
            // station ID check runs first because it also raises the local registration event.
            if (CreateLinkToRelay_Localhost_ByStationID(relay))
                return true;
            if (CreateLinkToRelay_Localhost_ByEndpoint(relay))
                return true;

            return false;
        }

        private bool CreateLinkToRelay_Localhost_ByStationID(OzP2PRemoteStation relay)
        {
            // The relay is this computer, so no socket is opened. The local RSA public key is
            // assigned and registration is signalled directly.
            if (relay.StationID == OzFeatureMyComputer.StationID)
            {
                relay.PublicKey = OzFeatureEncryption.RSAKey.PublicKey;
                CallOnRelayConnectionEstablished_SendRelayRegReq(relay);
                return true;
            }
            return false;
        }

        private bool CreateLinkToRelay_Localhost_ByEndpoint(OzP2PRemoteStation relay)
        {
            // Without an endpoint nothing can be judged as loopback, so the normal connection path
            // continues.
            if (String.IsNullOrEmpty(relay.NetworkEndpoint))
                return false;

            if (relay.NetworkEndpoint.Contains("127.0.0.1"))
            {
                // DNS is refreshed here only while DateOfLastDNSAttempt is still
                // DateTime.MinValue. refreshDNS stamps that field, so a relay gets at most one
                // such refresh through this path.
                if (relay.DateOfLastDNSAttempt == DateTime.MinValue)
                {
                    bool dnsUpdated;
                    refreshDNS(relay, out dnsUpdated, true);

                }
                // Rechecked because refreshDNS may have replaced the endpoint with the one from
                // DNS. Only an endpoint that is still loopback after the refresh skips the
                // connection.
                if (relay.NetworkEndpoint != null && relay.NetworkEndpoint.Contains("127.0.0.1"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Entry point for every link request in this class; under _createlock it filters the
        /// request, then hands it on. Before the worker thread exists it parks the relay;
        /// afterwards it queues DoMaster_CreateLinkToRelay on the worker, so callers do not wait
        /// for discovery.
        /// </summary>
        public void Master_CreateLinkToRelay(string source, OzP2PRemoteStation relay)
        {
            lock (_createlock)
            {
                // Checked again in DoMaster_CreateLinkToRelay, because the flag is set only when a
                // job starts running. Several jobs for the same relay can be queued before that
                // happens.
                if (relay.LinkCreationInProgress)
                {
                    return;
                }

                if (String.IsNullOrEmpty(relay.StationID))
                {
                    OzLogger.Log(combinedLogSource, LogLevel.Error, "[RelayManager] Link creation not possible. The station ID is empty.");
                    return;
                }

                OzLogger.Log(combinedLogSource, LogLevel.Information, "[RelayManager] Link creation to " + relay.StationID + " requested by " + source);

                // There is no worker thread before Start. The relay is remembered once, checked
                // with List.Contains, and replayed by createPendingRequests at the end of Start.
                if (relayCreationThread == null)
                {
                    if (!_createRelayList.Contains(relay))
                        _createRelayList.Add(relay);
                    return;
                }

                relayCreationThread.RunJobAsync("OzRelayManager/Master_CreateLinkToRelay", () =>
                {
                    DoMaster_CreateLinkToRelay(source, relay);
                });
            }
        }

        /// <summary>
        /// Called by Start after _createlock is released. Each parked relay becomes its own worker
        /// job, with source text "createPendingRequests".
        /// </summary>
        private void createPendingRequests()
        {
            foreach (OzP2PRemoteStation relay in _createRelayList)
            {
                relayCreationThread.RunJobAsync("OzRelayManager/createPendingRequests", () =>
                {
                    DoMaster_CreateLinkToRelay("createPendingRequests", relay);
                });
            }
        }

        /// <summary>
        /// The in-progress flag is read outside the lock as a fast exit, then set inside
        /// relay.LinkCreationLock. IsConnectionRequestedByMe is set because
        /// keepAlive_ScheduleReconnect and both connection events act only for relays this side
        /// asked for.
        /// </summary>
        private void DoMaster_CreateLinkToRelay(string source, OzP2PRemoteStation relay)
        {
            if (relay.LinkCreationInProgress)
            {
                return;
            }
            
            lock (relay.LinkCreationLock)
            {
                relay.LinkCreationInProgress = true;
                relay.IsConnectionRequestedByMe = true;
                try
                {
                    master_CreateLinkToRelay_Locked(relay);
                }
                finally
                {
                    // Cleared even if creation throws, so later requests for this relay are
                    // still handled.
                    relay.LinkCreationInProgress = false;
                }
            }
        }

        /// <summary>
        /// Steps in order: leave the reconnect list, skip localhost relays, skip already-connected
        /// relays, throttle attempts under 5 seconds apart, discover an endpoint, follow a stored
        /// redirect, upgrade a temporary link, then check the outcome. The two skips and success
        /// end quietly. Every failing exit calls scheduleFutureReconnect, so a relay this side
        /// wants keeps being retried.
        /// </summary>
        private void master_CreateLinkToRelay_Locked(OzP2PRemoteStation relay)
        {
            // Removed first so the keep-alive task does not start a second attempt while this one
            // runs. Any failure below puts the relay back on the list.
            keepAlive_Remove(relay);

            if (createLinkToRelay_Localhost(relay))
            {
                OzLogger.Log(combinedLogSource, LogLevel.Error, "[RelayManager] Create link result: Connection setup skipped. This relay points to localhost. " + relay.StationID);
                return;
            }

            // Checked before throttling so a link that already works is reported right away.
            // isRelayAlreadyConnected may also raise the registration event.
            if (isRelayAlreadyConnected(relay))
            {
                OzLogger.Log(combinedLogSource, LogLevel.Error, "[RelayManager] Create link result: Connection setup skipped. Relay is already connected. " + relay.StationID);
                return;
            }


            // Throttled attempts go back on the keep-alive list, so they are retried later instead
            // of being dropped.
            if (wasRelayConnectionAttemptNotLongAgo(relay.StationID))
            {
                OzLogger.Log(combinedLogSource, LogLevel.Information, "[RelayManager] Create link result: Link creation cancelled. Last attempt happened less than 5 seconds ago. " + relay.StationID);
                scheduleFutureReconnect(relay);
                return;
            }

            // False only when no endpoint was found and the link layer knows no link for the
            // station. A link already known lets the method continue.
            if (!discoverRelayEndpoint(relay))
            {
                OzLogger.Log(combinedLogSource, LogLevel.Error, "[RelayManager] Create link result: Discovery failed. Scheduling reconnect. " + relay.StationID);
                scheduleFutureReconnect(relay);
                return;
            }

            // After a redirect, the local variable refers to the target station. The upgrade and
            // the final check below therefore apply to the target.
            if (redirectRelayIfNeeded(ref relay))
            {
                OzLogger.Log(combinedLogSource, LogLevel.Information, "[RelayManager] Create link result: Relay redirection used from " + relay.StationID + " to " + relay.RedirectToStationID);
            }

            // Discovery creates links as Temporary. This promotes the station's link to Permanent
            // when one exists.
            upgradeLink(relay);

            // Success is judged by the link layer's state, not by the discovery result.
            if (isRelayAlreadyConnected(relay))
            {
                OzLogger.Log(combinedLogSource, LogLevel.Error, "[RelayManager] Create link result: Success. " + relay.StationID);
                return;
            }

            OzLogger.Log(combinedLogSource, LogLevel.Error, "[RelayManager] Create link result: Failed. " + relay.StationID);
            scheduleFutureReconnect(relay);
        }

        /// <summary>
        /// Once Stop has begun, nothing is rescheduled. Otherwise the link-lost handling runs
        /// first; it may raise OnRelayConnectionLost, refresh DNS and schedule the relay itself.
        /// keepAlive_ScheduleReconnect then ignores a relay that is already listed.
        /// </summary>
        private void scheduleFutureReconnect(OzP2PRemoteStation relay)
        {
            if (_stopRequested)
                return;
            OzLogger.Log(combinedLogSource, LogLevel.Information, "[RelayManager] Relay connection was not made possible by the discovery layer for relay: " + relay.StationID);
            OnLinkLostStationID(relay.StationID);
            keepAlive_ScheduleReconnect(relay);
        }

        /// <summary>
        /// Unknown reliability means the link layer knows no link, so the result is false; a known
        /// but not Connected link also gives false. A connected link resets KeepAliveMultiplier to
        /// 1.0, so later reconnect waits start again at 10 seconds. It also raises the registration
        /// event when the station is not registered yet; in both cases the result is true.
        /// </summary>
        private bool isRelayAlreadyConnected(OzP2PRemoteStation relay)
        {
            OzConnectionDescription currentConnection = OzFeatureP2PS2S.S2S_LinkAvailability.GetLinkInformation(relay.StationID);
            if (currentConnection.ConnectionReliability != OzConnectionReliability.Unknown)
            {
                if (currentConnection.ConnectionState != OzConnectionState.Connected)
                {
                    return false;
                }

                // The multiplier and registration flag are taken from the object the station
                // manager returns for this ID, which may not be the object passed in.
                OzP2PRemoteStation refreshedRelay = OzP2PRemoteStationManager.Instance.FindStation(relay.StationID);
                refreshedRelay.KeepAliveMultiplier = 1.0;

                if (refreshedRelay.IsRegisteredInRemoteRelay)
                {
                    return true;
                }
                else
                {
                    CallOnRelayConnectionEstablished_SendRelayRegReq(refreshedRelay);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the caller's reference is replaced, through the ref parameter. The stored redirect
        /// itself is not changed.
        /// </summary>
        private bool redirectRelayIfNeeded(ref OzP2PRemoteStation relay)
        {
            if (relay.RedirectToStationID == null)
                return false;
            relay = OzP2PRemoteStationManager.Instance.FindStation(relay.RedirectToStationID);
            return true;
        }

        /// <summary>
        /// Turns the station's endpoint candidates into one working endpoint and stores it when it
        /// changed. Without candidates, or when discovery finds nothing, the link layer's state
        /// decides the result.
        /// </summary>
        private bool discoverRelayEndpoint(OzP2PRemoteStation relay)
        {
            string endpoint = null;
            if (relay.NetworkEndpointCandidates != null)
            {
                // The flag tells OnLinkCreated_ShouldItBeUpgradedToPermanent and
                // OnLinkLostStationID that probe links for this relay belong to discovery.
                relay.IsDiscoveryInProgress = true;
                endpoint = discoverEndpoint(relay.StationID, relay.NetworkEndpointCandidates.ToList());
                // A cleared flag means killDiscovery ran while FindBestEndpoint was busy, because
                // a link was established. The relay then counts as reachable and true is returned
                // at once.
                if (relay.IsDiscoveryInProgress)
                {
                    relay.IsDiscoveryInProgress = false;
                }
                else
                {
                    return true;
                }
            }

            // The endpoint is written and saved only when it differs, so a repeated attempt with
            // the same result causes no store update.
            if (endpoint != null && relay.NetworkEndpoint != endpoint)
            {
                relay.NetworkEndpoint = endpoint;
                OzP2PRemoteStationManager.Instance.UpdateItem(relay);
            }

            OzConnectionDescription connectionDesc = OzFeatureP2PS2S.S2S_LinkAvailability.GetLinkInformation(relay.StationID);
            // Returns false only when discovery found nothing and the link layer knows no link. In
            // that case OnRelayConnectionLost is raised if the stored station was still marked
            // Connected.
            if (endpoint == null && connectionDesc.ConnectionReliability == OzConnectionReliability.Unknown)
            {
                OzLogger.Log(combinedLogSource, LogLevel.Warning, "[RelayManager] Could not find a working network endpoint for " + relay.StationID);
                CallOnRelayConnectionLost(relay.StationID);
                return false;
            }

            return true;
        }

        /// <summary>
        /// By default, a discovery procedure will create a Temporary link.
        /// This method upgrades the connection to Permanent
        /// </summary>
        /// <param name="relay"></param>
        private void upgradeLink(OzP2PRemoteStation relay)
        {
            // Nothing is done without a station ID or a link, or when the link's setup type is
            // anything other than Temporary.
            string stationID = relay.StationID;
            if (string.IsNullOrEmpty(stationID))
                return;
            OzP2PLink foundLink = OzLinkManager_Combined.Instance[stationID];
            if (foundLink == null)
                return;
            if (foundLink.ConnectionSetupType != OzConnectionSetupType.Temporary)
                return;
            OzLinkManager_Combined.Instance.UpgradeLinkToPermanentNow(foundLink);
        }

        /// <summary>
        /// Handling link creation event
        /// </summary>
        /// <param name="sender">Event sender type</param>
        /// <param name="e">Event arguments</param>
        private void OnLinkCreated_ShouldItBeUpgradedToPermanent(object sender, OzP2PConnectionCreateArgs e)
        {
            // The link layer asks whether a newly created link should become Permanent. Unknown
            // stations stay temporary, and so do relays still in discovery. For those,
            // master_CreateLinkToRelay_Locked calls upgradeLink after discovery finishes.
            OzP2PRemoteStation currentRelay = OzP2PRemoteStationManager.Instance.FindStation(e.StationID);
            if (currentRelay == null)
            {
                e.UpgradeToPermanent = false;
                return;
            }
            if (currentRelay.IsDiscoveryInProgress)
            {
                e.UpgradeToPermanent = false;
                return;
            }
            e.UpgradeToPermanent = true;
        }

        /// <summary>
        /// Based on a number of endpoints, this method tries to
        /// discover the most suitable relay endpoint.
        /// </summary>
        /// <param name="relayStationID">The relay station ID.</param>
        /// <param name="tryEndpoints">The possible endpoints.</param>
        /// <returns>The best working endpoint.</returns>
        private string discoverEndpoint(string relayStationID, List<string> tryEndpoints)
        {
            // Any exception from discovery is logged and turned into null. discoverRelayEndpoint
            // then handles a thrown error exactly like a failed discovery.
            try
            {
                string bestEndpoint;
                string portName;
                bool discoveryFound = OzLinkDiscoveryManager.Instance.FindBestEndpoint(relayStationID, tryEndpoints, out bestEndpoint, out portName);
                if (!discoveryFound)
                    return null;
                return bestEndpoint;
            }
            catch (Exception ex)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Link discovery error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Get the endpoint candidate string list from a DNS record.
        /// </summary>
        /// <param name="dnsRec"></param>
        /// <param name="tryEndpoints"></param>
        /// <returns></returns>
        private bool getEndpointListFromDns(OzChatDNSRecord dnsRec, out List<string> tryEndpoints)
        {
            // The list starts empty, so it is empty rather than null when the record lists no
            // relays.
            tryEndpoints = new List<string>();

            // Candidates are sorted by ascending RelayPriority, so the lowest priority value comes
            // first. A record without relays gives false, and findRelayInDns then leaves
            // NetworkEndpointCandidates unset.
            OzChatDNSRecordRelay[] relays = dnsRec.RelaysCopy.OrderBy(x => x.RelayPriority).ToArray();
            if (relays.Length < 1)
                return false;

            foreach (OzChatDNSRecordRelay dnsRelay in relays)
            {
                tryEndpoints.Add(dnsRelay.RelayEndpoint);
            }
            return true;
        }

        /// <summary>
        /// Returns true, if the relay connection is opened.
        /// In this case, true will be returned and the pointer
        /// will contain the public key of the relay.
        /// </summary>
        /// <param name="relayStationID">Relay station ID.</param>
        /// <param name="publicKey">Public key of the relay, if the relay is connected. Null if the relay is not connected.</param>
        /// <returns></returns>
        public bool IsRelayConnectionOpen(string relayStationID, out string publicKey)
        {
            // This station counts as an open relay and reports its own public key. Other stations
            // count only while the link layer reports Connected. Unlike isRelayAlreadyConnected,
            // registration is not considered.
            if (relayStationID == OzFeatureMyComputer.StationID)
            {
                publicKey = OzFeatureEncryption.RSAKey.PublicKey;
                return true;
            }

            OzConnectionDescription connectionInformation = OzFeatureP2PS2S.S2S_LinkAvailability.GetLinkInformation(relayStationID);
            if (connectionInformation.ConnectionState == OzConnectionState.Connected)
            {
                publicKey = connectionInformation.PublicKey;
                return true;
            }
            publicKey = null;
            return false;
        }


        /// <summary>
        /// Setup relay connections for a number of domains.
        /// </summary>
        /// <param name="domains"></param>
        public void SetupRelayConnectionsForDomains(List<string> domains)
        {
            // Empty entries and "localhost" in any letter case are skipped. A localhost lookup
            // needs a station ID, which this domain-only path does not supply.
            foreach (string domain in domains)
            {
                if (string.IsNullOrEmpty(domain))
                    continue;
                if (domain.ToLowerInvariant() == "localhost")
                    continue;
                setupRelayConnectionsForDomain(domain);
            }
        }

        /// <summary>
        /// Setup relay connections for a domain.
        /// </summary>
        /// <param name="domain"></param>
        private void setupRelayConnectionsForDomain(string domain)
        {
            // Each relay found for the domain gets a link request. "Domain <name>" is the source
            // text in the link creation log.
            foreach (OzP2PRemoteStation relay in LookupRelaysForDomain(domain))
            {
                Master_CreateLinkToRelay("Domain " + domain, relay);
            }
        }

        /// <summary>
        /// Lookup relays based on the domain.
        /// Add relay for persistence, if neccessary.
        /// </summary>
        public List<OzP2PRemoteStation> LookupRelaysForDomain(string domain)
        {
            // Starts from stored relays that claim the domain and drops those the current DNS
            // record no longer lists. Dropping removes the domain from the relay and clears its
            // cache entry. LookupRelay runs only when no relay remains. A missing DNS record
            // returns an empty list without changing stored relays.
            if (string.IsNullOrEmpty(domain))
            {
                OzLogger.Log(combinedLogSource, LogLevel.Error, "[RelayManager] While trying to create relay link: Could not find DNS entry for empty domain. " + Environment.StackTrace.ToString());
                return new List<OzP2PRemoteStation>();
            }
            List<OzP2PRemoteStation> relays = OzP2PRemoteStationManager
                .Instance.Select()
                .Where(
                    x => x.ServicedDomainsContains(domain)
                )
                .Query();

            // The loop walks a copy because relays is modified inside it.
            List<OzP2PRemoteStation> relayCopies = relays.ToList();
            OzChatDNSRecord dnsRec = OzChatDNSClient.Instance.LookupDNSRecord(domain, true);
            if (dnsRec == null)
            {
                string stackTrace = String.Empty;
                OzLogger.Log(combinedLogSource, LogLevel.Error, "[RelayManager] While trying to create relay link: Could not find DNS entry for domain: " + domain + " " + stackTrace);
                return new List<OzP2PRemoteStation>();
            }

            var dnsRelayStationIDs = dnsRec.RelaysCopy.Select(x => x.RelayStationID).ToList();
            foreach (OzP2PRemoteStation relay in relayCopies)
            {
                if (!dnsRelayStationIDs.Contains(relay.StationID))
                {
                    relay.ServicedDomainsRemove(domain);
                    // The cache entry is cleared so that the LookupRelay fallback below cannot
                    // return the stale cached list.
                    ClearDomainFromCache(domain);
                    relays.Remove(relay);
                }
            }

            if (relays.Count == 0)
            {
                bool newlyAdded;
                string errorMessage;

                // stationID is empty here, so determineDomainName keeps the plain domain and the
                // home relay switch does not apply.
                LookupRelay(domain, "", out relays, out newlyAdded, out errorMessage);
            }

            // A new list is returned, so callers do not hold a list that LookupRelay may have
            // taken from the cache.
            return relays.ToList();
        }

        /// <summary>
        /// Returns an empty list outside TcpBased mode. For each station, home relays are collected
        /// and merged without duplicates, using List.Contains. No link is requested here.
        /// </summary>
        public void LookupRelaysForStations(List<string> stations, out List<OzP2PRemoteStation> relays)
        {
            relays = new List<OzP2PRemoteStation>();
            if (OzFeatureP2PTransport.Config.OperationMode != OzChatNetworkMode.TcpBased)
                return;
            foreach (string station in stations)
            {
                List<OzP2PRemoteStation> foundRelays;
                setupRelayConnectionsForStation(station, out foundRelays);
                foreach (OzP2PRemoteStation relay in foundRelays)
                {
                    if (!relays.Contains(relay))
                    {
                        relays.Add(relay);
                    }
                }
            }
        }

        /// <summary>
        /// Setup relay connections for a station.
        /// </summary>
        /// <param name="station"></param>
        /// <param name="relays"></param>
        private void setupRelayConnectionsForStation(string station, out List<OzP2PRemoteStation> relays)
        {
            // Stored relays are matched on "localhost@<station>". Only when none match is
            // LookupRelay called with "localhost" and the station, which builds the same domain
            // and may go to DNS.
            string domain = "localhost@" + station;
            relays = OzP2PRemoteStationManager
                .Instance.Select()
                .Where(
                    x => x.ServicedDomainsContains(domain)
                )
                .Query().ToList();

            if (relays.Count == 0)
            {
                bool newlyAdded;
                string errorMessage;

                LookupRelay("localhost", station, out relays, out newlyAdded, out errorMessage);
            }
        }

        /// <summary>
        /// Each relay goes through Master_CreateLinkToRelay, which filters relays whose link
        /// creation is already running.
        /// </summary>
        public void CreateLinksToRelays(string source, List<OzP2PRemoteStation> relays)
        {
            foreach (OzP2PRemoteStation relay in relays)
            {
                Master_CreateLinkToRelay(source, relay);
            }
        }

        /// <summary>
        /// Lookup relay based on domain name.
        /// </summary>
        /// <param name="domain">Domain name.</param>
        /// <param name="relays">Result: relay connection informations.</param>
        /// <param name="newlyRegisteredDomain">Out parameter, indicating if the domain was newly added to cache.</param>
        public void LookupRelay(string domain, string stationID, out List<OzP2PRemoteStation> relays, out bool newlyRegisteredDomain, out string errorMessage)
        {
            // Outputs are preset for the early exit. When a home relay is needed but disabled, the
            // caller gets an empty list, false, and the Local mode message.
            relays = new List<OzP2PRemoteStation>();
            newlyRegisteredDomain = false;
            errorMessage = "Chat operation mode is set to Local.";

            string domainToLookup;
            bool requiresHomeRelay;
            determineDomainName(domain, stationID, out domainToLookup, out requiresHomeRelay);
            if (requiresHomeRelay && IsHomeRelayDisabled)
                return;

            // A successful lookup overwrites errorMessage, so the Local mode text only remains on
            // the early exit.
            lookupRelays(domainToLookup, out relays, out newlyRegisteredDomain, out errorMessage);

            // Relays that carry a RedirectToStationID are replaced in the list by their target
            // station.
            redirectRelaysIfNeeded(relays);
        }

        /// <summary>
        /// Only a "localhost" or null domain combined with a real station ID (non-empty and not
        /// "%") becomes "localhost@&lt;station&gt;" and needs the home relay. Example:
        /// ("localhost", "abc") gives "localhost@abc" and true; ("localhost", "%") gives
        /// "localhost" and false; ("example.org", "abc") gives "example.org" and false.
        /// </summary>
        private void determineDomainName(string domain, string stationID, out string domainLookup, out bool requiresHomeRelay)
        {
            if (domain == "localhost" || domain == null)
            {
                if (stationID != "%" && !string.IsNullOrEmpty(stationID))
                {
                    domainLookup = "localhost@" + stationID;
                    requiresHomeRelay = true;
                    return;
                }
            }
            domainLookup = domain;
            requiresHomeRelay = false;
        }

        /// <summary>
        /// Tries three sources in order: the cache, stored stations that serve the domain (which
        /// then get cached), and finally DNS. A DNS hit is merged into the store, cached, and
        /// returned as a one-element list.
        /// </summary>
        private void lookupRelays(string domainToLookup, out List<OzP2PRemoteStation> relays, out bool newlyRegisteredDomain, out string errorMessage)
        {
            errorMessage = null;
            relays = getRelaysFromCache(domainToLookup);
            if (relays != null)
            {
                newlyRegisteredDomain = false;
                return;
            }

            relays = OzP2PRemoteStationManager
                .Instance.Select()
                .Where(
                    x => x.ServicedDomainsContains(domainToLookup)
                )
                .Query();
            // Stored relays that serve the domain are cached, and newlyRegisteredDomain reports
            // whether the cache changed.
            if (relays.Count != 0)
            {
                addToCache(domainToLookup, relays, out newlyRegisteredDomain);
                return;
            }

            // The DNS client may answer from its cache here (true).
            findRelayInDns(domainToLookup, true, out OzP2PRemoteStation relay, out OzChatDNSRecord dnsRec, out errorMessage);
            if (relay == null)
            {
                // DNS gave no usable relay, so relays stays as the empty store query result.
                newlyRegisteredDomain = false;
                return;
            }

            newlyRegisteredDomain = true;
            OzP2PRemoteStation foundRelay = OzP2PRemoteStationManager
                .Instance
                .FindStation(relay.StationID);

            OzP2PRemoteStation persistentRelay;
            // An unknown relay is stored as built from DNS: it serves this domain, is wanted as
            // Connected, and is owned by this side.
            if (foundRelay == null)
            {
                relay.ServicedDomainsAdd(domainToLookup);
                relay.DesiredConnectionState = OzConnectionState.Connected;
                relay.IsConnectionRequestedByMe = true;
                OzP2PRemoteStationManager.Instance.Add(relay);

                persistentRelay = relay;
            }
            else
            {
                // An existing station keeps its own endpoint and key. Only the domain, desired
                // state and ownership flag change before it is saved.
                persistentRelay = foundRelay;
                persistentRelay.ServicedDomainsAdd(domainToLookup);
                persistentRelay.DesiredConnectionState = OzConnectionState.Connected;
                persistentRelay.IsConnectionRequestedByMe = true;
                OzP2PRemoteStationManager.Instance.UpdateItem(persistentRelay);
            }


            relays = new List<OzP2PRemoteStation>() { persistentRelay };
            // Overwrites the true set above with addToCache's result. That result is normally
            // true, since the domain had no cache entry when this call began.
            addToCache(domainToLookup, persistentRelay, out newlyRegisteredDomain);
        }

        /// <summary>
        /// Builds an unsaved station from a DNS record. It gets the main endpoint, every relay
        /// endpoint as a candidate in priority order, the public key, the station ID and the
        /// looked-up domain. relay is null when there is no record or the record has no
        /// RelayEndpoint.
        /// </summary>
        private void findRelayInDns(string domainLookup, bool useCache, out OzP2PRemoteStation relay, out OzChatDNSRecord dnsRec, out string errorMessage)
        {
            dnsRec = findRelayStationIDBasedOnDNS(domainLookup, useCache, out errorMessage);
            if (dnsRec == null)
            {
                relay = null;
                return;
            }

            if (string.IsNullOrEmpty(dnsRec.RelayEndpoint))
            {
                relay = null;
                return;
            }

            relay = new OzP2PRemoteStation(true);
            relay.NetworkEndpoint = dnsRec.RelayEndpoint;

            List<string> possibleEndpoints;
            if (getEndpointListFromDns(dnsRec, out possibleEndpoints))
            {
                relay.NetworkEndpointCandidates = possibleEndpoints.ToArray();
            }

            relay.PublicKey = dnsRec.RelayPublicKey;
            relay.StationID = dnsRec.RelayStationID;
            relay.ServicedDomainsAdd(domainLookup);
        }

        /// <summary>
        /// Based on a domain name, this method
        /// looks up the address of the relay, having
        /// this domain.
        /// </summary>
        /// <param name="domain">Domain name</param>
        /// <returns>DNS resource record</returns>
        private OzChatDNSRecord findRelayStationIDBasedOnDNS(string domain, bool useCache, out string errorMessage)
        {
            // On failure, the same text is both logged and returned through errorMessage, so
            // LookupRelay callers can show it.
            errorMessage = "";
            OzChatDNSRecord relayRes = OzChatDNSClient.Instance.LookupDNSRecord(domain, useCache);
            if (relayRes == null)
            {
                errorMessage = "Could not find relay using DNS for domain '" + domain + "'.";
                OzLogger.Log(M.LogSource, LogLevel.Error, errorMessage);
                return null;
            }
            return relayRes;
        }

        /// <summary>
        /// If there is no more domain in the list, it is closing the network connection from the side
        /// </summary>
        /// <param name="relay"></param>
        private void closeLinkToRelay(OzP2PRemoteStation relay)
        {
            // This computer never gets a network link to itself, so there is nothing to close for
            // its own ID.
            if (relay.StationID == OzFeatureMyComputer.StationID)
            {
                return;
            }
            OzFeatureP2PS2S.S2S_LinkAvailability.CloseLink(relay.StationID, "[RelayManager] Closing link.");
        }

        public void CloseLinks()
        {
            // Clears the combined link manager, giving "Network state changed" as the reason.
            // Called on network change before createLinks rebuilds links, and from Stop.
            OzLinkManager_Combined.Instance.Clear("Network state changed");
        }
        #endregion

        #region Relay host update monitoring
        /// <summary>
        /// Starting relay host update monitoring
        /// </summary>
        public void startRelayHostUpdateMonitoring()
        {
            // While subscribed, each DNS record the DNS client downloads is passed to
            // Instance_OnDNSRecordDownloaded.
            OzChatDNSClient.Instance.OnDNSRecordDownloaded += Instance_OnDNSRecordDownloaded;
        }

        /// <summary>
        /// Stopping relay host update monitoring
        /// </summary>
        public void stopRelayHostUpdateMonitoring()
        {
            OzChatDNSClient.Instance.OnDNSRecordDownloaded -= Instance_OnDNSRecordDownloaded;
        }

        /// <summary>
        /// Handling relay host update event
        /// </summary>
        /// <param name="sender">Event sender type</param>
        /// <param name="e">Event arguments</param>
        private void Instance_OnDNSRecordDownloaded(object sender, OzEventArgs<OzChatDNSRecord> e)
        {
            OzChatDNSRecord dnsRec = e.Item;
            string stationID = e.Item.RelayStationID;
            // Records whose relay station is not in the store are ignored.
            OzP2PRemoteStation relay = OzP2PRemoteStationManager.Instance.FindStation(stationID);
            if (relay == null)
            {
                return;
            }

            updateRelayEndpointTo(relay, dnsRec);
        }

        /// <summary>
        /// Update relay information based on DNS record.
        /// </summary>
        /// <param name="relay"></param>
        /// <param name="dnsRec"></param>
        private void updateRelayEndpointTo(OzP2PRemoteStation relay, OzChatDNSRecord dnsRec)
        {
        }

        /// <summary>
        /// Small test method: returns true, if the two endpoints contains the same ip address.
        /// </summary>
        /// <param name="networkEndpointA"></param>
        /// <param name="networkEndpointB"></param>
        /// <returns></returns>
        private bool pointsToSameIP(string networkEndpointA, string networkEndpointB)
        {
            // Ports are ignored; both hosts are resolved and their address strings compared. Any
            // shared address gives true. Example: two host names that resolve to the same address
            // match even with different ports. A host that fails to resolve contributes no
            // addresses.
            string hostA;
            int portA;
            CyneTraStrings.GetHostPort(networkEndpointA, out hostA, out portA);

            string hostB;
            int portB;
            CyneTraStrings.GetHostPort(networkEndpointB, out hostB, out portB);

            var ipAddressesA = resolveToIP(hostA);
            var ipAddressesB = resolveToIP(hostB);

            foreach (var ipA in ipAddressesA)
            {
                foreach (var ipB in ipAddressesB)
                {
                    if (ipA == ipB)
                        return true;
                }
            }
            return false;

        }

        /// <summary>
        /// Dns.GetHostEntry blocks while resolving. Any failure returns an empty array instead of
        /// throwing. Addresses are compared through their ToString text.
        /// </summary>
        private string[] resolveToIP(string hostname)
        {
            try
            {
                List<string> ips = new List<string>();
                var addresslist = Dns.GetHostEntry(hostname).AddressList;
                foreach (var address in addresslist)
                {
                    string ipstring = address.ToString();
                    ips.Add(ipstring);
                }
                return ips.ToArray();
            }
            catch
            {
                return new string[0];
            }
        }

        #endregion

        #region Keep alive, relay link state change and repair
        /// <summary>
        /// Read from OzLinkManager_Combined on every use, so relay manager entries land in the same
        /// log as the link manager's.
        /// </summary>
        OzLogSource combinedLogSource
        {
            get
            {
                return OzLinkManager_Combined.Instance.M.LogSource;
            }
        }

        private void setupLogging()
        {
            M.LogSource = OzLinkManager_Combined.Instance.M.LogSource;
        }

        private void initKeepAlive()
        {
            // keepAliveLock makes sure only one keep-alive pass runs at a time.
            keepAliveLock = new object();
        }

        /// <summary>
        /// Handle of the background task that calls keepAlive_reconnectRelays. It is null when no
        /// task is scheduled, and it is created and cleared only under the
        /// OzScheduledReconnectManager lock.
        /// </summary>
        OzHeartBeatEntry hbeKeepAlive;
        object keepAliveLock;
        /// <summary>
        /// True while a keep-alive pass runs. Read once outside keepAliveLock as a cheap early
        /// exit.
        /// </summary>
        bool keepAliveInProgress;

        /// <summary>
        /// Relays this side did not ask to connect to are not scheduled. The reconnect manager
        /// instance is the lock for both the list and hbeKeepAlive, so this method and
        /// keepAlive_Remove cannot interleave.
        /// </summary>
        private void keepAlive_ScheduleReconnect(OzP2PRemoteStation relay)
        {
            if (!relay.IsConnectionRequestedByMe)
            {
                return;
            }
            lock (OzScheduledReconnectManager.Instance)
            {
                // A relay that is already listed keeps its original schedule and delay.
                if (OzScheduledReconnectManager.Instance.ContainsRelay(relay))
                    return;

                OzLogger.Log(combinedLogSource, LogLevel.Information, "[RelayManager] Keepalive. Adding relay to scheduled reconnect request list: " + relay.StationID + " " + relay.NetworkEndpointCandidatesInList);
                setupScheduledReconnectRequest(relay);

                // The task is created only when none exists, so one task serves every relay on the
                // list.
                if (hbeKeepAlive == null)
                {
                    OzLogger.Log(combinedLogSource, LogLevel.Information, "[RelayManager] Keepalive enabled.");
                    hbeKeepAlive = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule(
                        "OzRelayManager/KeepAlive",
                        keepAlive_reconnectRelays,
                        TimeSpan.FromSeconds(10),
                        false
                    );
                }
            }
        }

        /// <summary>
        /// The wait is 10 seconds times KeepAliveMultiplier. Multiplier 1.0 gives 10 s; after three
        /// growth steps in keepAlive_reconnectRelay (1.2^3 = 1.728) it is about 17 s.
        /// </summary>
        private void setupScheduledReconnectRequest(OzP2PRemoteStation relay)
        {
            // The loss time is kept because isKeepAlive_connectionShouldHappenNow recomputes the
            // due time from it rather than from DateOfNextReconnect.
            relay.DateOfConnectionLostScheduledForReconnect = OzDateTime.Now;
            relay.IsReconnectInProgress = true;

            relay.DateOfNextReconnect = relay.DateOfConnectionLostScheduledForReconnect.AddSeconds(relay.KeepAliveMultiplier * 10);
            string logMessage = "[RelayManager] Keepalive. Will try to connect to relay in " + Math.Round(relay.KeepAliveMultiplier * 10) + " seconds at " + relay.DateOfNextReconnect.ToString("yyyy-MM-dd HH:mm:ss") + ". Relay:" + relay.StationID;
            OzLogger.Log(combinedLogSource, LogLevel.Information, logMessage);
            OzLogger.Log(relay.LogSource, LogLevel.Information, logMessage);

            OzScheduledReconnectManager.Instance.AddRelay(relay, relay.DateOfNextReconnect);
        }
        /// <summary>
        /// IsReconnectInProgress is cleared even when the relay is not listed. When the last relay
        /// leaves, the task is unscheduled and the handle set to null, so
        /// keepAlive_ScheduleReconnect will create a new task next time.
        /// </summary>
        private void keepAlive_Remove(OzP2PRemoteStation relay)
        {
            OzLogger.Log(combinedLogSource, LogLevel.Information, "[RelayManager] Keepalive removing requested: " + relay.StationID);
            lock (OzScheduledReconnectManager.Instance)
            {
                relay.IsReconnectInProgress = false;

                if (!OzScheduledReconnectManager.Instance.ContainsRelay(relay))
                    return;

                string logMessage = "[RelayManager] Keepalive. Removing relay from scheduled reconnect request list: " + relay.StationID;
                OzLogger.Log(relay.LogSource, LogLevel.Information, logMessage);
                OzLogger.Log(combinedLogSource, LogLevel.Information, logMessage);
                OzScheduledReconnectManager.Instance.RemoveRelay(relay);
                if (OzScheduledReconnectManager.Instance.Count == 0)
                {
                    string logMessage2 = "[RelayManager] Keepalive disabled.";
                    OzLogger.Log(relay.LogSource, LogLevel.Information, logMessage2);
                    OzLogger.Log(combinedLogSource, LogLevel.Information, logMessage2);

                    OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(hbeKeepAlive);
                    hbeKeepAlive = null;
                }
                else
                {
                    string logMessage3 = "[RelayManager] Keepalive reconnect checks will continue with " + OzScheduledReconnectManager.Instance.Count + " relays.";
                    OzLogger.Log(combinedLogSource, LogLevel.Information, logMessage3);
                }
            }
        }

        /// <summary>
        /// Double-checked flag. The first read avoids waiting on the lock while a pass runs. The
        /// second read, under keepAliveLock, stops a caller that passed the first read just before
        /// the flag was set.
        /// </summary>
        private void keepAlive_reconnectRelays()
        {
            OzLogger.Log(combinedLogSource, LogLevel.Information, "[RelayManager] Keepalive check requested.");
            if (keepAliveInProgress)
            {
                OzLogger.Log(combinedLogSource, LogLevel.Information, "[RelayManager] Keepalive check not done. Keepalive check in progress.");
                return;
            }
            lock (keepAliveLock)
            {
                if (keepAliveInProgress)
                    return;
                OzLogger.Log(combinedLogSource, LogLevel.Information, "[RelayManager] Keepalive check started.");
                keepAliveInProgress = true;
                // Exceptions are logged and not rethrown, so keepAliveInProgress is reset and
                // later passes still run.
                try
                {
                    keepAlive_reconnectRelaysSafe();
                }
                catch (Exception ex)
                {
                    OzLogger.Log(combinedLogSource, LogLevel.Error, "[RelayManager] Keepalive error. " + ex.Message);
                }
                OzLogger.Log(combinedLogSource, LogLevel.Information, "[RelayManager] Keepalive check completed.");
                keepAliveInProgress = false;
            }
        }

        /// <summary>
        /// Only the IDs are copied under the list lock. Each relay is then handled outside that
        /// lock, so relays can be removed and re-added during the pass without disturbing the loop.
        /// </summary>
        private void keepAlive_reconnectRelaysSafe()
        {
            List<string> relaysInScheduledList;
            lock (OzScheduledReconnectManager.Instance)
            {
                relaysInScheduledList = OzScheduledReconnectManager.Instance.Select().Query().Select(x => x.ID).ToList();
            }
            if (relaysInScheduledList.Count > 0)
                OzLogger.Log(combinedLogSource, LogLevel.Information, "[RelayManager] Keepalive check. " + relaysInScheduledList.Count + " relays found in reconnect list.");

            foreach (string relayID in relaysInScheduledList)
            {
                keepAlive_reconnectRelay(relayID);
            }
        }



        /// <summary>
        /// For a relay that is due: the multiplier grows by 20%, the relay leaves the list and its
        /// endpoints are refreshed. Links are then requested for the domains RefreshEndpoints
        /// returns, and this relay is reconnected only if RefreshEndpoints returns true.
        /// </summary>
        private void keepAlive_reconnectRelay(string relayID)
        {
            OzP2PRemoteStation relay = OzP2PRemoteStationManager.Instance.FindStation(relayID);
            if (relay == null)
            {
                string logMessage = "[RelayManager] Keepalive. Removing relay from reconnect list, because corresponding station ID not found. Relay:" + relayID;
                OzLogger.Log(combinedLogSource, LogLevel.Information, logMessage);
                // The list entry is dropped by ID because there is no station object to pass.
                OzScheduledReconnectManager.Instance.Remove(relayID, true);
                return;
            }

            // A relay that is not due yet stays on the list for a later pass.
            if (!isKeepAlive_connectionShouldHappenNow(relay))
            {
                string logMessage = "[RelayManager] Keepalive. Relay is not scheduled to reconnect yet. Relay:" + relayID;
                OzLogger.Log(combinedLogSource, LogLevel.Information, logMessage);
                return;
            }

            string logMessage2 = "[RelayManager] Keepalive. Connection requested to relay " + relay.StationID;
            OzLogger.Log(relay.LogSource, LogLevel.Information, logMessage2);
            OzLogger.Log(combinedLogSource, LogLevel.Information, logMessage2);

            // Growth stops once the multiplier reaches 1440, a 14400-second (4-hour) wait,
            // although the last step can go slightly past it. Example: 1.0 becomes 1.2, so the
            // next wait is 12 seconds.
            if (relay.KeepAliveMultiplier < 1440)
            {
                relay.KeepAliveMultiplier = relay.KeepAliveMultiplier * 1.2;
            }
            // Removed before reconnecting, so a failed attempt can schedule the relay again with
            // the new multiplier.
            keepAlive_Remove(relay);

            bool dnsNeeded;
            List<string> domainsToRefresh;

            dnsNeeded = relay.RefreshEndpoints(out domainsToRefresh);

            foreach (var domain in domainsToRefresh)
            {
                setupRelayConnectionsForDomain(domain);
            }

            // A false result is logged as the relay no longer serving its domains, and no
            // reconnect is requested for it.
            if (dnsNeeded)
            {
                Master_CreateLinkToRelay("Keepalive reconnect request", relay);
            }
            else
            {
                string logMessage3 = "[RelayManager] Keepalive. The service domaines have moved from relay " + relay.StationID + ". Reconnect not needed.";
                OzLogger.Log(relay.LogSource, LogLevel.Information, logMessage3);
                OzLogger.Log(combinedLogSource, LogLevel.Information, logMessage3);
            }
        }

        /// <summary>
        /// Due once the loss time plus 10 × multiplier seconds, truncated to whole seconds, is not
        /// after now. Example: lost at 12:00:00 with multiplier 1.728 gives (int)17.28 = 17 s, so
        /// the relay is due from 12:00:17.
        /// </summary>
        private bool isKeepAlive_connectionShouldHappenNow(OzP2PRemoteStation relay)
        {
            int seconds = (int)(10 * relay.KeepAliveMultiplier);
            DateTime now = OzDateTime.Now;
            if (relay.DateOfConnectionLostScheduledForReconnect.AddSeconds(seconds) > now)
            {
                return false;
            }
            string logMessage = "[RelayManager] Keepalive. Date of connection lost is " + relay.DateOfConnectionLostScheduledForReconnect.ToString() + ", now is " + now.ToString() + ". Reconnect should happen now for " + relay.StationID + " " + relay.NetworkEndpoint;
            OzLogger.Log(relay.LogSource, LogLevel.Information, logMessage);
            OzLogger.Log(combinedLogSource, LogLevel.Information, logMessage);
            return true;
        }

        private void startDNSMonitoring()
        {
            // Listens for changes to stored DNS records, which is separate from the download event
            // that startRelayHostUpdateMonitoring uses.
            OzChatDNSRecordManager.Instance.OnItemUpdated += Instance_OnItemUpdated;
        }
        private void stopDNSMonitoring()
        {
            OzChatDNSRecordManager.Instance.OnItemUpdated -= Instance_OnItemUpdated;
        }
        /// <summary>
        /// Each stored relay that claims the updated record's domain is checked against the record.
        /// A relay the record no longer lists loses the domain, and link setup runs again for that
        /// domain.
        /// </summary>
        private void Instance_OnItemUpdated(object sender, OzEventArgs<OzChatDNSRecord> e)
        {
            OzChatDNSRecord dnsRec = e.Item;
            string domain = e.Item.Domain;
            List<OzP2PRemoteStation> relays = OzP2PRemoteStationManager
                .Instance.Select()
                .Where(
                    x => x.ServicedDomainsContains(domain)
                )
                .Query();

            // No stored relay serves this domain, so there is nothing to reconcile.
            if (relays.Count == 0)
                return;

            foreach (OzP2PRemoteStation relay in relays)
            {
                fixRelayBasedOnDns(domain, relay, dnsRec);
            }
        }
        /// <summary>
        /// A relay that appears anywhere in the record keeps the domain. Only when no entry matches
        /// is the domain removed.
        /// </summary>
        private void fixRelayBasedOnDns(string domain, OzP2PRemoteStation relay, OzChatDNSRecord dns)
        {
            foreach (OzChatDNSRecordRelay relayInDNS in dns.RelaysCopy)
            {
                if (relayInDNSMatches(relay, relayInDNS))
                    return;
            }
            removeServicedDomainFromRelay(relay, domain);
        }

        /// <summary>
        /// Matching uses RelayStationID alone; endpoints and keys are not compared.
        /// </summary>
        private bool relayInDNSMatches(OzP2PRemoteStation relay, OzChatDNSRecordRelay relayInDNS)
        {
            if (relayInDNS.RelayStationID != relay.StationID)
                return false;
            return true;
        }

        /// <summary>
        /// After the domain is removed, setupRelayConnectionsForDomain looks the domain up again.
        /// That may reach DNS and request links to the relays now serving it.
        /// </summary>
        private void removeServicedDomainFromRelay(OzP2PRemoteStation relay, string domain)
        {
            OzLogger.Log(combinedLogSource, LogLevel.Information, "[RelayManager] DNS Update. Domain '" + domain + "' is no longer served by relay: " + relay.StationID);
            relay.ServicedDomainsRemove(domain);
            setupRelayConnectionsForDomain(domain);
        }

        /// <summary>
        /// If the relay wants to redirect, this method
        /// sends the redirection information.
        /// </summary>
        /// <param name="toStationID">The station ID of the other party.</param>
        /// <param name="connectionSetupType">The type of connection.</param>
        /// <returns>True, if a redirection message was sent.</returns>
        public bool sendRedirectResponseIfNeeded(string toStationID, OzConnectionSetupType connectionSetupType)
        {
            // Only incoming temporary links are redirected, and only while
            // RedirectIncomingRequestsTo is set. The PDU carries the target relay's station ID,
            // endpoint and public key and goes through the immediate delivery queue.
            if (connectionSetupType != OzConnectionSetupType.Temporary_Incoming)
                return false;
            if (RedirectIncomingRequestsTo == null)
                return false;

            // A true result makes OnLinkEstablishedNow skip the registration event for the
            // redirected station.
            OzLogger.Log(M.LogSource, LogLevel.Information, "[RelayManager] Relay redirection request sent to " + toStationID + ". Please go to " + RedirectIncomingRequestsTo.RelayStationID + " at " + RedirectIncomingRequestsTo.RelayEndpoint);
            OzPDU_S2S_Redirect pdu_s2s_redirect = new OzPDU_S2S_Redirect(RedirectIncomingRequestsTo.RelayStationID, RedirectIncomingRequestsTo.RelayEndpoint, RedirectIncomingRequestsTo.RelayPublicKey);
            OzDeliveryQueueImmediate.Instance.QueueForDelivery(pdu_s2s_redirect, toStationID, 0);
            return true;
        }

        /// <summary>
        /// When set, every new Temporary_Incoming link is answered with a redirect to this record's
        /// relay. Null turns redirection off.
        /// </summary>
        public OzChatDNSRecord RedirectIncomingRequestsTo = null;

        /// <summary>
        /// Handles a redirect from relay fromStationID. A redirect to the same station, or from an
        /// unknown station, is ignored.
        /// </summary>
        public void Redirect(string fromStationID, string toStationID, string toStationPublicKey, string toStationNetworkEndPoint)
        {
            if (fromStationID == toStationID)
                return;

            OzP2PRemoteStation fromStation = OzP2PRemoteStationManager.Instance.FindStation(fromStationID);
            if (fromStation == null)
                return;

            OzLogger.Log(fromStation.LogSource, LogLevel.Information, "[RelayManager] Relay redirection registered from " + fromStationID + " to " + toStationID);

            // The target is created if unknown; otherwise its key and endpoint are replaced and
            // any redirect it had is cleared.
            OzP2PRemoteStation toStation = CreateOrUpdateRelay(toStationID, toStationPublicKey, toStationNetworkEndPoint);

            // This is the same object as fromStation; assigning a reference does not copy it.
            OzP2PRemoteStation fromStationCopy = fromStation;
            fromStationCopy.RedirectToStationID = toStationID;
            // Domains are moved before both saves, so the target is stored with them and the
            // source with an empty domain list.
            copyServicedDomains(fromStationCopy, toStation);
            OzP2PRemoteStationManager.Instance.UpdateItem(toStation);
            OzP2PRemoteStationManager.Instance.UpdateItem(fromStationCopy);

            // The DNS client is told about the new relay for the old station before the old link
            // closes.
            OzChatDNSClient.Instance.UpdateRelayDetails_OnRedirectOrConnect(fromStationCopy.StationID, toStation.StationID, toStation.NetworkEndpoint, toStation.PublicKey);

            // The old link is closed only once the store and the DNS details point at the target;
            // the link to the target is requested last.
            closeLinkToRelay(fromStationCopy);
            Master_CreateLinkToRelay("Redirect request", toStation);
        }

        /// <summary>
        /// A new station is added to the store. An existing one only gets its key, endpoint and
        /// cleared redirect set in memory; Redirect saves it immediately afterwards.
        /// </summary>
        private OzP2PRemoteStation CreateOrUpdateRelay(string toStationID, string toStationPublicKey, string toStationNetworkEndPoint)
        {
            OzP2PRemoteStation toStation = OzP2PRemoteStationManager.Instance.FindStation(toStationID);
            if (toStation == null)
            {
                toStation = new OzP2PRemoteStation();
                toStation.StationID = toStationID;
                toStation.DesiredConnectionState = OzConnectionState.Connected;
                toStation.IsConnectionRequestedByMe = true;
                toStation.PublicKey = toStationPublicKey;
                toStation.NetworkEndpoint = toStationNetworkEndPoint;
                toStation.RedirectToStationID = null;

                OzP2PRemoteStationManager.Instance.Add(toStation);
                return toStation;
            }

            toStation.PublicKey = toStationPublicKey;
            toStation.NetworkEndpoint = toStationNetworkEndPoint;
            toStation.RedirectToStationID = null;

            return toStation;
        }

        /// <summary>
        /// Domains already on the target are not added twice. The source's list is then emptied.
        /// </summary>
        private void copyServicedDomains(OzP2PRemoteStation fromStation, OzP2PRemoteStation toStation)
        {
            foreach (string fromStationDomain in fromStation.ServicedDomainsCopy)
            {
                if (!toStation.ServicedDomainsContains(fromStationDomain))
                {
                    toStation.ServicedDomainsAdd(fromStationDomain);
                }
            }
            fromStation.ServicedDomainsClear();
        }

        /// <summary>
        /// Rewrites the list in place and keeps its order. A relay with RedirectToStationID is
        /// replaced by the station found for that ID.
        /// </summary>
        private void redirectRelaysIfNeeded(List<OzP2PRemoteStation> relays)
        {
            List<OzP2PRemoteStation> relaysCopy = relays.ToList();
            relays.Clear();
            foreach (OzP2PRemoteStation relay in relaysCopy)
            {
                if (relay.RedirectToStationID == null)
                {
                    relays.Add(relay);
                    continue;
                }
                OzP2PRemoteStation foundRelay = OzP2PRemoteStationManager.Instance.FindStation(relay.RedirectToStationID);
                relays.Add(foundRelay);
            }
        }

        private void OnLinkLost(object sender, OzP2PConnectionLostArgs e)
        {
            OnLinkLostStationID(e.StationID);
        }

        /// <summary>
        /// Losses reported while discovery is running are ignored. Otherwise registration is reset.
        /// A redirected relay only has its link closed and is not reconnected. Any other relay
        /// raises OnRelayConnectionLost if it was marked Connected, may get a DNS refresh, and
        /// joins the keep-alive list.
        /// </summary>
        private void OnLinkLostStationID(string StationID)
        {
            OzP2PRemoteStation relay = OzP2PRemoteStationManager.Instance.FindStation(StationID);
            if (relay == null)
            {
                OzLogger.Log(combinedLogSource, LogLevel.Warning, "[RelayManager] Link lost. Station not found. " + StationID);
                return;
            }
            if (relay.IsDiscoveryInProgress)
            {
                OzLogger.Log(combinedLogSource, LogLevel.Warning, "[RelayManager] Link lost. Discovery in progress. " + StationID);
                return;
            }
            // Cleared so that CallOnRelayConnectionEstablished_SendRelayRegReq sends registration
            // again after the next connect.
            relay.IsRegisteredInRemoteRelay = false;

            if (!String.IsNullOrEmpty(relay.RedirectToStationID))
            {
                OzLogger.Log(combinedLogSource, LogLevel.Warning, "[RelayManager] Link lost. This link was redirected. From " + relay.StationID + " to " + relay.RedirectToStationID);
                closeLinkToRelay(relay);
                return;
            }

            OzLogger.Log(combinedLogSource, LogLevel.Warning, "[RelayManager] Link lost. Relay connection down. " + relay.StationID + " (" + relay.NetworkEndpoint + ")");
            CallOnRelayConnectionLost(StationID);

            updateRelay(relay);

            keepAlive_ScheduleReconnect(relay);
        }

        private void OnLinkEstablished(object sender, OzP2PConnectionEstablishedArgs e)
        {
            // The key the link presented is passed to the DNS client's FixPublicKey before the
            // station itself is updated.
            OzChatDNSClient.Instance.FixPublicKey(e.StationID, e.RSAPublicKey);
            OnLinkEstablishedNow(sender, e);
        }
        /// <summary>
        /// Any exception is logged at Information level and swallowed, so an error here does not
        /// propagate into the link layer's event.
        /// </summary>
        private void OnLinkEstablishedNow(object sender, OzP2PConnectionEstablishedArgs e)
        {
            try
            {
                OzP2PRemoteStation relay = OzP2PRemoteStationManager.Instance.FindStation(e.StationID);
                if (relay == null)
                    return;

                // May end discovery for the relay and take it off the keep-alive list, depending
                // on the setup type.
                killDiscovery(relay, e.ConnectionSetupType);

                // IsFirstConnectionFailure = true makes the first isDnsUpToDate call after a later
                // loss force a refresh. SleepMinutes restarts the DNS backoff at 10 minutes.
                relay.IsFirstConnectionFailure = true;
                relay.SleepMinutes = 10;
                relay.DateOfLastSuccessfulConnection = OzDateTime.Now;
                OzP2PRemoteStationManager.Instance.UpdateItem(relay);

                OzLogger.Log(M.LogSource, LogLevel.Information, "[RelayManager] Relay connection established " + relay.StationID + " (" + relay.NetworkEndpoint + ")");
                // If the link presented a key that differs from the stored one, the stored key is
                // replaced and PublicKeyWarning is set.
                FixRelayDns(relay, e.RSAPublicKey);

                // A redirected incoming link gets the redirect message instead of the registration
                // event.
                if (sendRedirectResponseIfNeeded(e.StationID, e.ConnectionSetupType))
                    return;

                CallOnRelayConnectionEstablished_SendRelayRegReq(relay);
            }
            catch (Exception ex)
            {
                string logMessage = "[RelayManager] Keepalive. OnLinkEstablishedNow error: " + ex.Message;
                OzLogger.Log(combinedLogSource, LogLevel.Information, logMessage);
            }
        }

        /// <summary>
        /// While relay creation is in pending state,
        /// incoming connections will kill the discovery.
        /// 
        /// In that case, the relay connection should
        /// be removed from the keepalive/discovery
        /// management.
        /// 
        /// But, for example if a redirection is requested,
        /// the connection should be removed from keepalive,
        /// while the discovery will not be killed.
        /// 
        /// </summary>
        /// <param name="relay">The relay.</param>
        /// <param name="setupType">Connection setup type: redirect or remote/local party initiated.</param>
        private void killDiscovery(OzP2PRemoteStation relay, OzConnectionSetupType setupType)
        {
            // Returns early only when discovery is running and the link is not Temporary_Incoming.
            // A link created by this station's own discovery therefore leaves the flag for
            // discoverRelayEndpoint to clear. In every other case discovery is marked finished and
            // the relay leaves the keep-alive list.
            if (relay.IsDiscoveryInProgress && (setupType != OzConnectionSetupType.Temporary_Incoming))
                return;

            relay.IsDiscoveryInProgress = false;

            string logMessage = "[RelayManager] Keepalive. Discovery finished. Removing relay from scheduled reconnect request list: " + relay.StationID;
            OzLogger.Log(combinedLogSource, LogLevel.Information, logMessage);
            keepAlive_Remove(relay);
            logMessage = "[RelayManager] Keepalive. Discovery finished. Removing relay completed. from scheduled reconnect request list: " + relay.StationID;
            OzLogger.Log(combinedLogSource, LogLevel.Information, logMessage);
        }

        public void FixRelayDns(OzP2PRemoteStation relay, string publicKey)
        {
            // Equal keys cause no store update.
            if (relay.PublicKey == publicKey)
                return;
            relay.PublicKeyWarning = true;
            relay.PublicKey = publicKey;
            OzP2PRemoteStationManager.Instance.UpdateItem(relay);
        }

        private void updateRelay(OzP2PRemoteStation relay)
        {
            // Redirected relays are never refreshed from DNS.
            if (!String.IsNullOrEmpty(relay.RedirectToStationID))
                return;

            if (isDnsUpToDate(relay))
            {
                return;
            }

            bool dnsUpdated;
            // A reconnect is requested only when refreshDNS actually changed the endpoints or the
            // key.
            refreshDNS(relay, out dnsUpdated);
            if (dnsUpdated)
            {
                tryToReconnect(relay);
            }
        }

        /// <summary>
        /// Returns false, meaning refresh needed, in four cases: the record expired and the last
        /// DNS attempt was over 60 minutes ago; the network changed after that attempt; the
        /// first-failure flag is set (it is consumed here); or SleepMinutes have passed since the
        /// last attempt. In the last case SleepMinutes doubles while below 1440, so the required
        /// gaps run 10, 20, 40 minutes up to 2560.
        /// </summary>
        private bool isDnsUpToDate(OzP2PRemoteStation relay)
        {
            if (relay.DateOfExpiry < OzDateTime.Now && (relay.DateOfLastDNSAttempt.AddMinutes(60) < (OzDateTime.Now)))
                return false;
            if (DateOfNetworkChange > relay.DateOfLastDNSAttempt)
                return false;
            if (relay.IsFirstConnectionFailure)
            {
                relay.IsFirstConnectionFailure = false;
                return false;
            }
            if (relay.DateOfLastDNSAttempt.AddMinutes(relay.SleepMinutes) < (OzDateTime.Now))
            {
                if (relay.SleepMinutes < (24 * 60))
                {
                    relay.SleepMinutes *= 2;
                }
                return false;
            }
            return true;
        }

        private void refreshDNS(OzP2PRemoteStation relay, out bool dnsUpdated, bool useCache = false)
        {
            // Stamped first, so failed lookups also count toward the backoff in isDnsUpToDate.
            relay.DateOfLastDNSAttempt = DateTime.Now;
            // A relay with no serviced domains is marked Removed and saved instead of being looked
            // up.
            if (relay.ServicedDomainsEmpty())
            {
                relay.DesiredConnectionState = OzConnectionState.Removed;
                OzP2PRemoteStationManager.Instance.UpdateItem(relay);
                dnsUpdated = false;
                return;
            }
            // Only the first serviced domain is looked up.
            string relayDomain = relay.ServicedDomainsCopy[0];

            OzP2PRemoteStation relayRes;
            OzChatDNSRecord dnsRec;
            string statusMessage;
            findRelayInDns(relayDomain, useCache, out relayRes, out dnsRec, out statusMessage);
            if (relayRes == null || string.IsNullOrEmpty(relayRes.StationID))
            {
                dnsUpdated = false;
                return;
            }
            // A DNS record that now names a different relay station is not treated as an update
            // for this relay.
            if (relayRes.StationID != relay.StationID)
            {
                dnsUpdated = false;
                return;
            }
            // When the candidates or the public key differ, the endpoint, candidates, key and
            // expiry are copied from the DNS-built station and saved.
            if (!relayRes.NetworkEndpointCandidates_Matches(relay.NetworkEndpointCandidates) || relayRes.PublicKey != relay.PublicKey)
            {
                dnsUpdated = true;
                relay.PublicKey = relayRes.PublicKey;
                relay.NetworkEndpoint = relayRes.NetworkEndpoint;
                relay.NetworkEndpointCandidates = relayRes.NetworkEndpointCandidates;
                relay.DateOfExpiry = relayRes.DateOfExpiry;
                OzP2PRemoteStationManager.Instance.UpdateItem(relay);
                return;
            }
            dnsUpdated = false;
        }

        // this method tries to reconnect to a necessarily relay, only one
        private void tryToReconnect(OzP2PRemoteStation relay)
        {
            // Looks the station up by relay.ID to confirm it is still in the store before
            // requesting a link.
            OzP2PRemoteStation checkRelay = OzP2PRemoteStationManager.Instance.FindStation(relay.ID);
            if (checkRelay == null)
            {
                return;
            }

            OzLogger.Log(M.LogSource, LogLevel.Information, "[RelayManager] Reconnecting to relay after DNS update " + relay.StationID + " (" + relay.NetworkEndpoint + ")");
            Master_CreateLinkToRelay("Reconnect after DNS update", relay);
        }

        #endregion

        #region Create links
        /// <summary>
        /// Create links to all relays
        /// </summary>
        private void createLinks(string source)
        {
            // Requests links for every stored station that is wanted as Connected and requested by
            // this side, once per station ID, skipping this computer. Runs at Start, after a
            // network connection is established, and after wake-up.
            var domains = OzP2PRemoteStationManager
                .Instance
                .Select()
                .Where(
                    x => x.DesiredConnectionState == OzConnectionState.Connected
                    && x.IsConnectionRequestedByMe == true
                )
                .Query()
                .ToList();

            List<string> stations = new List<string>();

            foreach (OzP2PRemoteStation relay in domains)
            {
                OzLogger.Log(M.LogSource, LogLevel.Information, "[RelayManager] Creating link to relay " + relay.StationID + " (" + relay.NetworkEndpoint + ")");
                if (relay.StationID == OzFeatureMyComputer.StationID)
                    continue;      // localhost should have no network connection
                // Several stored entries can share a StationID; only the first one gets a request.
                if (stations.Contains(relay.StationID))
                    continue;

                stations.Add(relay.StationID);
                Master_CreateLinkToRelay("OzRelayManager/createLinks/" + source, relay);
            }
        }




        /// <summary>
        /// Sometimes we receive relay station ID, endpoint, publik key from an other instance.
        /// It means that we would like to create a network object point to a well known relay.
        /// </summary>
        public void CreateLinkToRelay(string source, string relayStationID, string relayEndpoint, string relayPublicKey, string servicedDomain)
        {
            // Makes sure a stored station for this relay serves servicedDomain, then requests a
            // link. A new station is built from the supplied values. An existing station keeps its
            // endpoint and key and only gains the domain.
            OzP2PRemoteStation relay = OzP2PRemoteStationManager.Instance.FindStation(relayStationID);
            if (relay == null)
            {
                relay = new OzP2PRemoteStation();
                relay.NetworkEndpoint = relayEndpoint;
                relay.PublicKey = relayPublicKey;
                relay.StationID = relayStationID;
                relay.DesiredConnectionState = OzConnectionState.Connected;
                relay.IsConnectionRequestedByMe = true;
                relay.ServicedDomainsAdd(servicedDomain);
                OzP2PRemoteStationManager.Instance.Add(relay);
            }
            if (!relay.ServicedDomainsContains(servicedDomain))
            {
                relay.ServicedDomainsAdd(servicedDomain);
                relay.DesiredConnectionState = OzConnectionState.Connected;
                relay.IsConnectionRequestedByMe = true;
                OzP2PRemoteStationManager.Instance.UpdateItem(relay);
            }
            Master_CreateLinkToRelay(source, relay);
        }

        public void DestroyAllRelayConnections()
        {

        }
        #endregion

        #region Cleanup
        /// <summary>
        /// Every stored station whose ID is not in the keep list is a candidate. Only candidates
        /// whose current link is Outgoing are closed and marked Removed; stations with other link
        /// setups stay.
        /// </summary>
        public void CleanupOutgoing(List<string> relayStationsIDsToKeep)
        {
            List<OzP2PRemoteStation> relaysToKill = new List<OzP2PRemoteStation>();
            List<OzP2PRemoteStation> relays = OzP2PRemoteStationManager
                .Instance.Select().Query();
            foreach (OzP2PRemoteStation relay in relays)
            {
                if (!relayStationsIDsToKeep.Contains(relay.StationID))
                {
                    relaysToKill.Add(relay);
                }
            }
            killRelaysWithOutgoingLinks(relaysToKill);
        }

        private void killRelaysWithOutgoingLinks(List<OzP2PRemoteStation> relaysToKill)
        {
            List<OzP2PRemoteStation> declaredAsOutgoing = new List<OzP2PRemoteStation>();
            foreach (OzP2PRemoteStation relay in relaysToKill)
            {
                OzConnectionDescription connectionInformation = OzFeatureP2PS2S.S2S_LinkAvailability.GetLinkInformation(relay.StationID);
                if (connectionInformation.ConnectionSetupType == OzConnectionSetupType.Outgoing)
                {
                    declaredAsOutgoing.Add(relay);
                }
            }

            foreach (OzP2PRemoteStation relay in declaredAsOutgoing)
            {
                OzLogger.Log(OzFeatureP2PS2S.Instance.LogSource, LogLevel.Warning, "[RelayManager] Removing link to relay, because it is no longer needed: " + relay.StationID);
                OzFeatureP2PS2S.S2S_LinkAvailability.CloseLink(relay.StationID, "[RelayManager] Kill link.");
                relay.DesiredConnectionState = OzConnectionState.Removed;
                OzP2PRemoteStationManager.Instance.UpdateItem(relay);
            }
        }

        #endregion

        #region Local client events

        /// <summary>
        /// If a connection was established successfully, this event is raised.
        /// </summary>
        public event System.EventHandler<OzEventArgs<OzP2PRemoteStation>> OnRelayConnectionEstablished_SendStationRegistratino;

        /// <summary>
        /// Marks the relay Connected and raises the registration event. It does not raise the event
        /// when the relay is already connected and registered, or was not requested by this side.
        /// It also skips when a registration is still in progress and was sent under 10 seconds
        /// ago.
        /// </summary>
        private void CallOnRelayConnectionEstablished_SendRelayRegReq(OzP2PRemoteStation relay)
        {
            // if already registered, skip event
            if (relay.ConnectionState == OzConnectionState.Connected && relay.IsRegisteredInRemoteRelay)
            {
                return;
            }
            // Set before the ownership check, so CallOnRelayConnectionLost can later see this
            // relay as connected even when no event is raised.
            relay.ConnectionState = OzConnectionState.Connected;

            // Not required by me
            if (!relay.IsConnectionRequestedByMe)
            {
                return;
            }


            if (relay.IsRegistrationInRemoteRelayInProgress && relay.IsRegistrationInRemoteRelaySentAt.AddSeconds(10) > OzDateTime.Now)
            {
                return;
            }

            // Check, lock, check again on the relay object, so only one caller per 10-second
            // window raises the event. Example: sent at 12:00:00, a call at 12:00:08 returns, and
            // one at 12:00:11 sends again.
            lock (relay)
            {
                if (relay.IsRegistrationInRemoteRelayInProgress && relay.IsRegistrationInRemoteRelaySentAt.AddSeconds(10) > OzDateTime.Now)
                {
                    return;
                }
                relay.IsRegistrationInRemoteRelayInProgress = true;
                relay.IsRegistrationInRemoteRelaySentAt = OzDateTime.Now;
            }


            var e = new OzEventArgs<OzP2PRemoteStation>(relay);
            OnRelayConnectionEstablished_SendStationRegistratino.Raise(this, e);
        }

        /// <summary>
        /// If a connection was lost, this event is raised.
        /// </summary>
        public event System.EventHandler<OzEventArgs<string>> OnRelayConnectionLost;
        /// <summary>
        /// Fires only on a Connected-to-Disconnected transition, so repeated losses raise the event
        /// once. Stations not requested by this side change state without an event.
        /// </summary>
        private void CallOnRelayConnectionLost(string relayStationId)
        {
            OzP2PRemoteStation relay = OzP2PRemoteStationManager.Instance.FindStation(relayStationId);
            if (relay == null)
            {
                return;
            }
            if (relay.ConnectionState != OzConnectionState.Connected)
            {
                return;
            }
            relay.ConnectionState = OzConnectionState.Disconnected;

            if (!relay.IsConnectionRequestedByMe)
            {
                return;
            }

            var e = new OzEventArgs<string>(relayStationId);
            OnRelayConnectionLost.Raise(this, e);
        }
        #endregion

        #region Config / link / DNS monitor
        /// <summary>
        /// Handling link changes
        /// </summary>
        public void subscribeForLinkChangeEvents()
        {
            // All four handlers are removed again in unsubscribeFromLinkChangeEvents; the two
            // methods must keep the same set.
            OzFeatureP2PS2S.S2S_LinkAvailability.OnLinkCreated_ShouldItBeUpgradedToPermanent += OnLinkCreated_ShouldItBeUpgradedToPermanent;
            OzFeatureP2PS2S.S2S_LinkAvailability.OnLinkEstablished += OnLinkEstablished;
            OzFeatureP2PS2S.S2S_LinkAvailability.OnLinkLost += OnLinkLost;
            OzFeatureP2PS2S.S2S_LinkAvailability.OnStationRenamed += OnStationRenamed;
        }
        public void unsubscribeFromLinkChangeEvents()
        {
            OzFeatureP2PS2S.S2S_LinkAvailability.OnLinkCreated_ShouldItBeUpgradedToPermanent -= OnLinkCreated_ShouldItBeUpgradedToPermanent;
            OzFeatureP2PS2S.S2S_LinkAvailability.OnLinkEstablished -= OnLinkEstablished;
            OzFeatureP2PS2S.S2S_LinkAvailability.OnLinkLost -= OnLinkLost;
            OzFeatureP2PS2S.S2S_LinkAvailability.OnStationRenamed -= OnStationRenamed;
        }

        private void OnStationRenamed(object sender, OzP2PStationsRenamedArgs e)
        {

        }

        /// <summary>
        /// Handling network changes
        /// </summary>
        public void subscribeForNetworkChangeEvents()
        {
            // Both handlers are removed in unsubscribeFromNetworkChangeEvents, which Stop calls.
            OzFeatureMyComputer.Instance.OnNetworkConnectionEstablished += Instance_OnNetworkConnectionEstablished;
            OzFeatureMyComputer.Instance.OnWakeUp += Instance_OnWakeUp;
        }
        public void unsubscribeFromNetworkChangeEvents()
        {
            OzFeatureMyComputer.Instance.OnWakeUp -= Instance_OnWakeUp;
            OzFeatureMyComputer.Instance.OnNetworkConnectionEstablished -= Instance_OnNetworkConnectionEstablished;
        }

        private void Instance_OnNetworkConnectionEstablished(object sender, EventArgs e)
        {
            // Set one second back, so DNS attempts made while links are rebuilt count as newer
            // than the change. isDnsUpToDate forces a refresh for relays whose last attempt came
            // before it.
            DateOfNetworkChange = DateTime.Now.AddSeconds(-1);
            CloseLinks();
            createLinks("NetworkConnectionEstablished");
        }


        private void Instance_OnWakeUp(object sender, EventArgs e)
        {
            OzLogger.Log(combinedLogSource, LogLevel.Information, "[RelayManager] Waking up from sleep.");
            // Rebuilding is deferred by 15 seconds on the background thread instead of running
            // inside the wake-up event.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzRelayManager/Instance_OnWakeUp", createLinksOnWakeup, OzDateTime.Now.AddSeconds(15), false);
        }

        private void createLinksOnWakeup()
        {
            OzLogger.Log(combinedLogSource, LogLevel.Information, "[RelayManager] Waking up from sleep/reconnecting links.");
            createLinks("createLinksOnWakeup");
        }
        #endregion

        #region Start/Stop
        /// <summary>
        /// Compared in isDnsUpToDate with each relay's last DNS attempt; it starts at construction
        /// time.
        /// </summary>
        public DateTime DateOfNetworkChange;
        /// <summary>
        /// Set at the start of Stop. scheduleFutureReconnect checks it, so failed link attempts
        /// stop being rescheduled.
        /// </summary>
        bool _stopRequested;

        public void Start()
        {

            // The worker thread starts first, so Master_CreateLinkToRelay calls made by
            // createLinks queue jobs instead of parking relays. The config is applied before
            // createLinks so disabled home relays are already Removed. Parked requests are
            // dispatched after the lock is released.
            lock (_createlock)
            {
                startRelayThread();
 
                loadConfig();
                subscribeForConfigChange();
                subscribeForLinkChangeEvents();
                subscribeForNetworkChangeEvents();
                createLinks("Start");

                startRelayHostUpdateMonitoring();
                startDNSMonitoring();
            }

            createPendingRequests();
        }
        public void Stop()
        {
            // Set before discovery and the worker are stopped, so attempts that fail during
            // shutdown are not rescheduled.
            _stopRequested = true;
            OzLinkDiscoveryManager.Instance.Stop();
            stopRelayThread();

            unsubscribeFromConfigChange();
            unsubscribeFromLinkChangeEvents();
            unsubscribeFromNetworkChangeEvents();
            CloseLinks();
            stopRelayHostUpdateMonitoring();
            stopDNSMonitoring();
        }
        #endregion

        #region RelayConnectionWorker Thread
        OzThreadModule relayCreationThread;

        private void startRelayThread()
        {
            // A new thread module is created on each Start.
            relayCreationThread = new OzThreadModule("OzRelayManager");
            relayCreationThread.Start(ThreadPriority.Normal);
        }



        private void stopRelayThread()
        {
            relayCreationThread.RequestStop();
        }

        #region RelayCreateLock

        /// <summary>
        /// CreateLinkToRelay is not permitted to run
        /// simultaneously. This lock object takes care of that.
        /// </summary>
        object _createlock;

        /// <summary>
        /// Create lock object
        /// </summary>
        private void createLockObject()
        {
            // _createRelayList is created alongside _createlock because it is only added to while
            // that lock is held.
            _createlock = new object();
            _createRelayList = new List<OzP2PRemoteStation>();
        }
        #endregion


        #region Relay creation threadrunner
        /// <summary>
        /// Relays requested before the worker thread existed. Master_CreateLinkToRelay fills it,
        /// and createPendingRequests replays it.
        /// </summary>
        List<OzP2PRemoteStation> _createRelayList;
        #endregion
        #endregion

        #region Singleton persistence
        /// <summary>
        /// Relay manager instance.
        /// </summary>
        private static readonly object sync = new object();
        private static OzRelayManager _instance;

        /// <summary>
        /// Relay manager instance.
        /// </summary>
        public static OzRelayManager Instance
        {
            get
            {
                // Creates the instance on first use, so the getter does not return null.
                CreateInstance();
                return _instance;
            }
        }

        /// <summary>
        /// Create relay manager instance
        /// </summary>
        public static void CreateInstance()
        {
            // Double-checked creation: the unlocked check keeps later calls cheap, and the locked
            // check stops two threads from both constructing.
            if (_instance != null)
            {
                return;
            }
            lock (sync)
            {
                if (_instance == null)
                {
                    _instance = new OzRelayManager();
                }
            }
        }

        /// <summary>
        /// Returns whether the instance is created or not
        /// </summary>
        public static bool IsCreated => _instance != null;

        /// <summary>
        /// Builds all shared state (create lock, parked list, attempt table, log source, cache,
        /// network-change time and keep-alive lock) before any other member can run. No events are
        /// subscribed until Start.
        /// </summary>
        private OzRelayManager()
        {
            createLockObject();
            setupCreateLinkAttempts();
            setupLogging();
            createRelayConnectionCache();
            DateOfNetworkChange = DateTime.Now;
            initKeepAlive();
        }
        protected override void SafeDispose()
        {
            // Only logs and defers to the base class. Events, links and the worker thread are
            // released by Stop.
            OzLogger.Log(combinedLogSource, LogLevel.Information, "[RelayManager] Keepalive / Relay manager disposed.");
            base.SafeDispose();
        }

        #endregion
    }
}
