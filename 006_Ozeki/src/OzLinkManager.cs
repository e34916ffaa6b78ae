using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// This class manages P2P links
    /// </summary>
    public class OzLinkManager : OzItemManager<OzP2PLink>, IOzP2P_S2S_TransportAndLinkPorvider, IOzP2P_S2S_LinkAvailability, IOzP2P_S2S_Transport
    {

        #region Connection Attempt protector

        /// <summary>
        /// Maps an endpoint string to the time of the last allowed connection attempt to it. Being
        /// static, it is shared by every manager instance in the process, so the ten-second
        /// throttle in canConnect applies across instances too.
        /// </summary>
        static ConcurrentDictionary<string, DateTime> _connectionAttempts;

        private void setupConnectionAttemptProtect()
        {
            // Created only when still null, so a second manager built later reuses the dictionary
            // the first one created rather than resetting the throttle history.
            if (_connectionAttempts == null)
            {
                _connectionAttempts = new ConcurrentDictionary<string, DateTime>();
            }
        }

        /// <summary>
        /// Rate-limits outgoing connects per endpoint: the first attempt is recorded and allowed,
        /// an attempt within ten seconds of the recorded time is refused, and a later one is
        /// allowed and recorded. Example: allowed at t=0s, refused at t=5s (0+10 &gt; 5, and the
        /// time is not updated), allowed at t=11s, which also records 11s.
        /// </summary>
        bool canConnect(string ipandport)
        {

            DateTime now = DateTime.Now;
            DateTime lastConnectionAttempt;

            if (!_connectionAttempts.TryGetValue(ipandport, out lastConnectionAttempt))
            {
                _connectionAttempts.TryAdd(ipandport, now);
                return true;
            }

            // A refused attempt returns before the update below, so the ten-second window always
            // counts from the last allowed attempt, not from the last refused one.
            if (lastConnectionAttempt.AddSeconds(10) > now)
            {
                OzLogger.Log(OzFeatureP2PTransport.Instance.LogSource, LogLevel.Warning, " x ", "[LinkManager] Too quick reconnect. Last connection attempt to connect to " + ipandport + " happend less then 10 seconds ago. At: \r\n" + Environment.StackTrace);
                return false;
            }

            // The update lambda ignores the old value, so the entry is simply overwritten with the
            // current time.
            _connectionAttempts.AddOrUpdate(ipandport, now, (key, oldval) => { return now; });

            return true;
        }
        #endregion

        #region User Events

        /// <summary>
        /// Lets subscribers of OnLinkCreated_ShouldItBeUpgradedToPermanent decide, through the args
        /// object, whether a new client link is upgraded. AddLink_Client calls it before MasterAdd,
        /// so the decision is applied before the link can be found by any lookup.
        /// </summary>
        private void upgradeLinkToPermenant(OzP2PLink link)
        {
            OzP2PConnectionCreateArgs args = new OzP2PConnectionCreateArgs(link.RemoteStationID);
            CallOnP2PLinkCreatedAskShouldIUpgradeToPermanent(args);
            // Stays false unless a handler sets it, so with no subscribers a client link remains
            // Temporary_Outgoing.
            if (args.UpgradeToPermanent)
            {
                UpgradeLinkToPermanentNow(link);
            }
        }

        /// <summary>
        /// This event is rased, when the P2P Link was created, so the programmer can configure the link
        /// 
        /// For permanent links, set UpgradeToPermanent = true.
        /// </summary>
        public event EventHandler<OzP2PConnectionCreateArgs> OnLinkCreated_ShouldItBeUpgradedToPermanent;
        private void CallOnP2PLinkCreatedAskShouldIUpgradeToPermanent(OzP2PConnectionCreateArgs args)
        {
            OnLinkCreated_ShouldItBeUpgradedToPermanent.Raise(this, args);
        }

        /// <summary>
        /// Upgrades dynamic P2P links to permanent links
        /// </summary>
        /// <param name="p2pLink"></param>
        public void UpgradeLinkToPermanentNow(OzP2PLink p2pLink)
        {
            // Dynamic_Client changes handling elsewhere: setupClientConnection uses the keep-alive
            // layer's ConnectManaged instead of Connect, server client disconnects and
            // removeIfDisconnected leave the link in place, and isDisconnected queues data for it
            // instead of failing it.
            p2pLink.ConnectionSetupType = OzConnectionSetupType.Dynamic_Client;
            OzP conn = p2pLink.Connection;
            // With no connection or no keep-alive layer yet, only the setup type changes;
            // connection management is enabled here only when both exist.
            if (conn == null) return;
            OzP_KeepAlive keepaliveLayer = conn.Stack.FindLayerByType<OzP_KeepAlive>();
            if (keepaliveLayer == null) return;
            keepaliveLayer.KeepAliveTimer.EnableConnectionManagement();
        }
        #endregion

        #region Listener
        /// <summary>
        /// This list contains the servers of the domain
        /// </summary>
        public List<OzP> LocalServers;

        /// <summary>
        /// This method sets up the listener
        /// </summary>
        public void setupListener()
        {
            // Replaced with a fresh empty list on each call; the virtual createListener is what
            // fills it, and StartListen and stopListener walk it.
            LocalServers = new List<OzP>();
            OzConf_Chat config = OzFeatureP2PTransport.Config;
            OzLogger.Log(OzFeatureP2PTransport.Instance.LogSource, LogLevel.Information, "[LinkManager] P2P host listener " + GetType().Name + " started at: '" + config.ServerConfig.ListenPort + "'");
            // This runs from the base constructor, so an override of createListener executes
            // before the body of any derived constructor.
            createListener(config);
            // Paired with unsubscribeFromNetworkChanged in SafeDispose.
            subscribeForNetworkChanged();
        }

        /// <summary>
        /// The base version adds no servers, so LocalServers stays empty and StartListen connects
        /// nothing.
        /// </summary>
        protected virtual void createListener(OzConf_Chat config)
        {
        }
        #endregion

        #region Firewall
        const bool signatureVerfication = false;
        /// <summary>
        /// While this is false, isFirewallBlocked returns false for every endpoint, although NACKs
        /// still record entries in stationsInFirewall.
        /// </summary>
        bool _firewallEnabled = false;
        /// <summary>
        /// Keyed by the host part that extractIP takes from an endpoint, so every port of one host
        /// shares a single entry.
        /// </summary>
        ConcurrentDictionary<string, OzP2PFirewallEntry> stationsInFirewall;

        void setupFirewall()
        {
            stationsInFirewall = new ConcurrentDictionary<string, OzP2PFirewallEntry>();
        }
        /// <summary>
        /// Answers false when the firewall is disabled, when no host can be taken from the endpoint
        /// or when the host has no entry; otherwise the entry's IsBlocked decides.
        /// </summary>
        bool isFirewallBlocked(string remoteEndpoint)
        {
            if (!_firewallEnabled) return false;

            string ip;
            if (!extractIP(remoteEndpoint, out ip))
                return false;

            OzP2PFirewallEntry fw;

            if (!stationsInFirewall.TryGetValue(ip, out fw)) return false;

            return fw.IsBlocked();
        }

        /// <summary>
        /// Counts one NACK against the remote host, creating its entry on first use.
        /// sendWelcomeNack calls this, so every NACK this manager sends is recorded against the
        /// host it goes to.
        /// </summary>
        void registerInFirewallBlockList(string remoteEndpoint)
        {
            OzP2PFirewallEntry entry;
            string host;
            if (!extractIP(remoteEndpoint, out host))
                return;

            if (!stationsInFirewall.TryGetValue(host, out entry))
            {
                entry = new OzP2PFirewallEntry();
                stationsInFirewall.AddOrUpdate(host, entry, (key, oldval) => { return entry; });
            }

            // RegisterNack runs both for a newly created entry and for one found by the lookup.
            entry.RegisterNack();
        }


        
        bool extractIP(string remoteEndpoint, out string host)
        {
            try
            {
                // The empty catch below turns any parse failure into the fallback path rather than
                // an error.
                Uri uri = new Uri(remoteEndpoint);

                host = uri.Host;
                return true;
            }
            catch { }

            string host2;
            int port;
            CyneTraStrings.GetHostPort(remoteEndpoint, out host2, out port);
            host = host2;
            return true;
        }

        #endregion 

        #region Receive Handshake PDUs
        /// <summary>
        /// Ages in seconds. A link that has had no welcome is disconnected after 30 seconds by
        /// removeIfNoWelcomeReceived.
        /// </summary>
        private const int TIMEOUT_NoWelcome = 30;
        /// <summary>
        /// Within 60 seconds of its age, a new higher-priority duplicate is the one dropped in
        /// destroyLowerPriorityLink.
        /// </summary>
        private const int TIMEOUT_UseOriginalLink = 60;
        /// <summary>
        /// Links younger than 120 seconds skip the disconnect and no-traffic checks in
        /// checkNodeActivity.
        /// </summary>
        private const int TIMEOUT_TooYoung = 120;
        /// <summary>
        /// Idle limit for removeIfNoTraffic in seconds; myReceiveNow also compares PDU processing
        /// time in milliseconds against it, so processing that takes more than 300 ms is logged.
        /// </summary>
        private const int TIMEOUT_NoTraffic = 300;

        /// <summary>
        /// Handles the peer's rejection of our welcome. The checks run in order: a "Version
        /// outdated" reason detaches the link, a link no longer registered drops the PDU, a second
        /// NACK after one resend removes the link, a server-side link is removed at once, and only
        /// a client-side link gets one more welcome.
        /// </summary>
        void received_WelcomeMessageNAck(OzP fromConn, OzPDU_S2S_WelcomeNAck pdu)
        {
            OzP2PLink connectionToRename = (OzP2PLink)fromConn.Owner;

            if (unsupportedVersionMessageReceived(connectionToRename, pdu))
                return;

            if (linkRemoved(connectionToRename, "Welcome PDU NACK", pdu.MyStationID))
                return;

            OzLogger.Log(M.LogSource, LogLevel.Warning, "[Handshake In] Welcome PDU NACK received (" + pdu.Reason + ") from " + pdu.MyStationID + " (" + fromConn.RemoteEndPoint + ").");

            // welcomeResent is set just before the single resend below, so a client link gets at
            // most one retry before being removed.
            if (connectionToRename.welcomeResent)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "[Handshake Error] Welcome PDU NACK received twice (" + pdu.Reason + ") from " + pdu.MyStationID + " (" + fromConn.RemoteEndPoint + "). Closing connection.");
                Remove("Welcome NACK received, welcome already resent." + pdu.Reason, connectionToRename);
                return;
            }

            // The incoming side never resends a welcome; a NACK there ends the link.
            if (connectionToRename.ConnectionSetupType == OzConnectionSetupType.Temporary_Incoming)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "[Handshake Error] Welcome PDU NACK received (" + pdu.Reason + ") " + pdu.MyStationID + " (" + fromConn.RemoteEndPoint + "). Closing connection.");

                Remove("Nack received. " + pdu.Reason, connectionToRename);
                return;
            }

            OzLogger.Log(M.LogSource, LogLevel.Error, "[Handshake Resend] Resending welcome PDU to " + pdu.MyStationID + " (" + fromConn.RemoteEndPoint + ").");

            // The flag is set before sending, so a NACK arriving for the resent welcome already
            // sees it.
            OzPDU_S2S_Welcome toSend = new OzPDU_S2S_Welcome(OzFeatureMyComputer.StationID);
            connectionToRename.welcomeResent = true;
            SendDataToConn(fromConn, toSend);
        }

        /// <summary>
        /// Reacts to the exact reason string that rejectOldUnsupportedVersion_SendNack puts into
        /// its NACK. cleanupLinkBeforeRemove detaches the connection, fails queued data and raises
        /// the lost events, but it does not take the link out of the manager.
        /// </summary>
        private bool unsupportedVersionMessageReceived(OzP2PLink p2pLink, OzPDU_S2S_WelcomeNAck pdu)
        {
            if (pdu.Reason == "Version outdated")
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "[Handshake In] Connection rejected by remote " + pdu.MyStationID + ". This version is no longer supported. Please upgrade your Ozeki 10 client.");

                // We should not try this again...
                cleanupLinkBeforeRemove(p2pLink);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Entry point for every PDU from a link connection; null PDUs are ignored and anything
        /// else is cast to OzPDU_S2S, which throws InvalidCastException for other PDU types, then
        /// handed to ReceiveData for the receive thread.
        /// </summary>
        void Client_OnDataReceived(object sender, OzPDUTransferEventArgs e)
        {
            OzP conn = e.Protocol;

            if (e.PDU == null) return;

            var pdu = (OzPDU_S2S) e.PDU;

            OzLogger.Log(M.LogSource, LogLevel.Information, "[Data in] from " + conn.LayerBelowToTheBottom.RemoteEndPoint + ". " + pdu);

            ReceiveData(conn, pdu);
        }

        /// <summary>
        /// Rasied when data is received from the remote P2P station
        /// </summary>
        public event EventHandler<OzP2PDataTransmitArgs> OnDataReceived;
        /// <summary>
        /// Raises OnDataReceived on whatever thread calls it; myReceive calls it from the
        /// upper-layer thread.
        /// </summary>
        private void CallOnP2PDataReceived(string fromRemoteStationID, OzPDU_S2S data)
        {
            OzP2PDataTransmitArgs args = new OzP2PDataTransmitArgs(fromRemoteStationID, data);
            OnDataReceived.Raise(this, args);
        }

        /// <summary>
        /// Link connection lost on any link, used for "sql" service
        /// </summary>
        public event EventHandler<OzP2PConnectionLostArgs> OnConnectionLost;
        /// <summary>
        /// Marks the link Disconnected and refreshes DateCreated on the calling thread, then queues
        /// the events. OnConnectionLost is raised for every link, while OnLinkLost needs
        /// RelevantForUpperLayers to be true when the job runs.
        /// </summary>
        void CallOnP2PConnectionLost(OzP2PLink link)
        {
            if (link == null) return;

            link.DateCreated = OzDateTime.Now;
            link.ConnectionState = OzConnectionState.Disconnected;

            // Event rasing on own thread to avoid recursion; while the manager is stopped there is
            // no such thread and the event is not raised, as a stopped thread skips its jobs.
            _connectionEventReportThread?.RunJobSync("OzLinkManager/CallOnP2PConnectionLost", () =>
            {
                OnConnectionLost.Raise(this, new OzP2PConnectionLostArgs(link.RemoteStationID, link.RemoteEndPoint));
                // In this class RelevantForUpperLayers becomes true only in
                // finalizeP2PConnectionSetup, so a link that never finished its handshake, or was
                // refused for its version, raises only OnConnectionLost.
                if (!link.RelevantForUpperLayers)
                {
                    return;
                }
                CallOnP2PLinkLost(link);
            });
        }

        /// <summary>
        /// Link connection lost on "relevant" links that matter, used for "p2p" service.
        /// </summary>
        public event EventHandler<OzP2PConnectionLostArgs> OnLinkLost;
        /// <summary>
        /// finalizeP2PConnectionSetup_Failed clears RelevantForUpperLayers before the event, so a
        /// repeated loss on the same link object does not raise OnLinkLost again until another
        /// handshake completes.
        /// </summary>
        void CallOnP2PLinkLost(OzP2PLink p2pLink)
        {
            if (p2pLink == null) return;
            finalizeP2PConnectionSetup_Failed(p2pLink);
            OnLinkLost.Raise(this, new OzP2PConnectionLostArgs(p2pLink.RemoteStationID, p2pLink.RemoteEndPoint));
        }

        void LocalServer_OnDisconnected(object sender, OzConnEventArgs e)
        {
            OzLogger.Log(M.LogSource, LogLevel.Information, "[LinkManager] The P2P subsytem is down (" + e.ConnHandler + ").");
        }

        /// <summary>
        /// A server-side client dropped its transport. The link that owns the connection is removed
        /// unless it is Dynamic_Client; links without an owner are logged and ignored.
        /// </summary>
        void LocalServer_OnClientDisconnected(object sender, OzConnEventArgs e)
        {
            OzP p = e.ConnHandler as OzP;
            if (p == null) return;
            OzP2PLink link;
            if (!findRegisteredP2pLink(p, out link))
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "[LinkManager] Could not find P2P link for disconnected TCP client. Remote endpoint: " + p.RemoteEndPoint + ". Local endpoint: " + p.LocalEndPoint);
                return;
            }

            if (link.ConnectionSetupType == OzConnectionSetupType.Dynamic_Client) return;
            Remove("[LinkManager] Network server client disconnect detected.", link);
        }

        /// <summary>
        /// Sets Disconnected before removal; the link is still taken out of the manager through
        /// Remove, so nothing from the link is kept.
        /// </summary>
        void disconnectProperly(OzP2PLink link, string reason)
        {
            link.ConnectionState = OzConnectionState.Disconnected;
            disconnectAndRemove(link, reason);
        }

        /// <summary>
        /// Remove stores the reason on the link for MasterRemove's log line.
        /// </summary>
        void disconnectAndRemove(OzP2PLink link, string reason)
        {
            Remove(reason, link);
        }

        /// <summary>
        /// The possibility to decline connections with unsupported endpoints.
        /// </summary>
        /// <param name="remoteEndPoint"></param>
        /// <returns></returns>
        public virtual bool IsCompatibleEndpoint(string remoteEndPoint)
        {
            // The base implementation declines every endpoint until a subclass overrides it.
            return false;
        }

        /// <summary>
        /// Removes all links regardless of station ID 
        /// </summary>
        /// <param name="remoteEndpoint">The network endpoint, which will be cleared</param>
        public void RemoveLinksWithEndpoint(string remoteEndpoint)
        {
            // Matches the endpoint string exactly. RemoveReason is not set here, so MasterRemove
            // logs whatever reason these links already carry.
            List<OzP2PLink> links = this.Select().Where((link) => link.RemoteEndPoint == remoteEndpoint).Query();
            if (links.Count == 0) return;
            base.Remove(links);
        }
        /// <summary>
        /// Gets the RSA public key of a remote station with the specified ID
        /// </summary>
        /// <param name="remoteStationID"></param>
        /// <returns></returns>
        public string GetRSAPublicKey(string remoteStationID)
        {
            // Returns null when no link has the ID. The key is stored by
            // finalizeP2PConnectionSetup from the WelcomeAck, so it is available only after a
            // handshake has completed on that link.
            OzP2PLink foundLink;
            if (!FindLinkForRemoteStation(remoteStationID, out foundLink))
                return null;

            return foundLink.RemoteStationPublicKey;
        }
        /// <summary>
        /// Linear search over the manager's items; when more than one link carries the ID, the
        /// first one in query order is returned. Most paths also use it to check that a link is
        /// still registered under its ID.
        /// </summary>
        public bool FindLinkForRemoteStation(string remoteStationID, out OzP2PLink foundLink)
        {
            List<OzP2PLink> links = this.Select().Where((link) => link.RemoteStationID == remoteStationID).Query().ToList();
            if (links.Count == 0)
            {
                foundLink = null;
                return false;
            }
            foundLink = links[0];
            return true;
        }


        /// <summary>
        /// Counts welcomes per link and picks the path: the first runs the normal naming flow, the
        /// second renegotiates priority, and the third and later are refused. Server side example:
        /// welcome 1 gets a welcome back and the normal flow, welcome 2 gets a welcome back and the
        /// second path, welcome 3 gets a NACK and a DUP with no welcome back.
        /// </summary>
        void received_WelcomeMessage(OzP conn, OzPDU_S2S_Welcome pdu)
        {
            if (conn.Owner == null)
            {

                OzLogger.Log(M.LogSource, LogLevel.Information, "[LinkManager] Welcome message received from unregistered client " + conn.RemoteEndPoint + ". My endpoint is " + conn.LocalEndPoint);
                // For an incoming connection this creates a Temporary_Incoming link and makes it
                // the connection's owner, so the cast below finds a link.
                LocalServer_OnConnectionRegistered(this, new OzConnEventArgs(conn));
            }

            var link = (OzP2PLink) conn.Owner;

            // Reset to zero by setupClientConnection and myConnectionConnected_AsClient, so
            // counting restarts for each new client connection.
            link.welcomeReceived++;

            // Sending this echo before the processing below also lets the client pass myReceive's
            // welcome-first gate, so the ACK that follows is not dropped there.
            if (link.ConnectionSetupType == OzConnectionSetupType.Temporary_Incoming && link.welcomeReceived < 3)
                sendWelcome(link);  // If we are server and we haven't already sent welcome, we respond with welcome

            if (link.welcomeReceived > 2) 
            {
                OzLogger.Log(link.M.LogSource, LogLevel.Information, "[LinkManager] Welcome message received again (3rd) from " + conn.RemoteEndPoint + ". My endpoint is " + conn.LocalEndPoint);

                received_3rdWelcomeMessage_On_EstablishedLink(link, conn, pdu);
                return;
            }
            else if (link.welcomeReceived > 1) 
            {
                OzLogger.Log(link.M.LogSource, LogLevel.Information, "[LinkManager] Welcome message received again (2nd) from " + conn.RemoteEndPoint + ". My endpoint is " + conn.LocalEndPoint);

                received_2ndWelcomeMessage_On_EstablishedLink(link, conn, pdu);
                return;
            }

            OzLogger.Log(link.M.LogSource, LogLevel.Information, "[LinkManager] Welcome message received to create the link " + conn.RemoteEndPoint + ". My endpoint is " + conn.LocalEndPoint);
            received_WelcomeMessage_On_NonEstablishedLink(link, conn, pdu);
        }

        /// <summary>
        /// Stores what the peer announced, checks the link is still registered, then runs the
        /// decision chain.
        /// </summary>
        private void received_WelcomeMessage_On_NonEstablishedLink(OzP2PLink link, OzP conn, OzPDU_S2S_Welcome pdu)
        {
            setupLink(link, conn, pdu);
            if (linkRemoved(link, "Welcome PDU", link.RemoteStationID))
                return;

            received_WelcomeMessage_ProcessPDU(link, pdu);
        }

        /// <summary>
        /// requestedID keeps the name the peer claims, while RemoteStationID stays as it was (for
        /// incoming links the "Undefined_" placeholder) until the decision chain renames it.
        /// </summary>
        OzP2PLink setupLink(OzP2PLink link, OzP conn, OzPDU_S2S_Welcome pdu)
        {
            link.Connection = conn;
            link.RemoteStationVersion = pdu.ProtocolVersion;
            link.requestedID = pdu.MyStationID;
            link.Priority = pdu.Priority;
            return link;
        }

        /// <summary>
        /// The NACK also counts against the remote host in the firewall table through
        /// sendWelcomeNack; the DUP follows on the same connection.
        /// </summary>
        void received_3rdWelcomeMessage_On_EstablishedLink(OzP2PLink link, OzP conn, OzPDU_S2S_Welcome pdu)
        {
            OzLogger.Log(LogSource, LogLevel.Warning, "[LinkManager] Received 3rd welcome message on established link. Rejecting handshake. " + link.RemoteStationID);

            sendWelcomeNack(link, pdu, "Too many handshake attempts");

            // We have to send a duplication ack, because maybe it will reduce the problem
            sendWelcomeDup(link, pdu);
        }

        /// <summary>
        /// A repeated welcome on a link that already ran the naming flow. When the peer's priority
        /// beats the encoder layer's, this side takes the peer's link ID and a priority above it.
        /// Example: peer 500, encoder 300, so link and encoder get 500 plus Random.Next(1000),
        /// which is 0 to 999, say 742, and the encoder ID becomes pdu.LinkID.
        /// </summary>
        void received_2ndWelcomeMessage_On_EstablishedLink(OzP2PLink link, OzP conn, OzPDU_S2S_Welcome pdu)
        {
            OzLogger.Log(this.LogSource, LogLevel.Warning, "[LinkManager] Received 2nd welcome message on established link. " + link.RemoteStationID);

            // The encoder layer is used without a null check, so a stack without it throws here
            // and myReceiveNow logs the exception.
            var keep = conn.Stack.FindLayerByType<OzP_P2PTransport_Encoder>();
            if (pdu.Priority > keep.Priority)
            {
                OzLogger.Log(this.LogSource, LogLevel.Information, "Accepting remote link ID");

                link.Priority = pdu.Priority + new Random().Next(1000);
                keep.Priority = link.Priority;
                keep.ID = pdu.LinkID;
            }

            OzLogger.Log(this.LogSource, LogLevel.Warning, "[LinkManager] Sending 2nd welcome on link " + link.ConnectionSetupType + ". " + link.RemoteStationID);
            // A welcome goes back before the same decision chain as a first welcome runs again.
            sendWelcome(link);
            received_WelcomeMessage_ProcessPDU(link, pdu);
        }

        /// <summary>
        /// Decision chain, each step returning when it has answered the peer: refuse a missing
        /// version, ACK when the name already matches, ACK after a rename when the claimed ID is
        /// free, and otherwise settle the duplicate with the link that holds that ID.
        /// </summary>
        private void received_WelcomeMessage_ProcessPDU(OzP2PLink link, OzPDU_S2S_Welcome pdu)
        {
            if (rejectOldUnsupportedVersion_SendNack(link, pdu))
                return;

            if (noRenameNeeded_SendAck(link, pdu))
                return;

            OzP2PLink existingLink;
            if (linkRename_SendAck(link, pdu, out existingLink))
                return;

            destroyLowerPriorityLink(link, pdu, existingLink);
        }

        /// <summary>
        /// Covers client links created with the right station ID and links already renamed by an
        /// earlier welcome.
        /// </summary>
        private bool noRenameNeeded_SendAck(OzP2PLink link, OzPDU_S2S_Welcome pdu)
        {
            string currentStationID = link.RemoteStationID;
            if (pdu.MyStationID == currentStationID)
            {
                OzLogger.Log(link.M.LogSource, LogLevel.Information, "[LinkManager] Matching link id. Accepting connection. " + link.RemoteEndPoint + ".");
                sendWelcomeAck(link, pdu);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The ACK carries this station's ID, the ID the peer claimed, this station's RSA public
        /// key and the peer's endpoint as seen from here, which the receiver stores as its public
        /// endpoint.
        /// </summary>
        private void sendWelcomeAck(OzP2PLink link, OzPDU_S2S_Welcome pdu)
        {
            var rsAPublicKey = "";

            var toSend = new OzPDU_S2S_WelcomeAck(pdu.ID, OzFeatureMyComputer.StationID, pdu.MyStationID,  OzFeatureEncryption.RSAKey.PublicKey, rsAPublicKey, link.RemoteEndPoint);
            SendDataToConn(link.Connection, toSend);
        }

        /// <summary>
        /// Outcomes: the claimed ID belongs to this link, so ACK; it is free, so this link is
        /// renamed and ACKed; another link holds it, so false is returned with that link in
        /// existingLink for destroyLowerPriorityLink.
        /// </summary>
        private bool linkRename_SendAck(OzP2PLink link, OzPDU_S2S_Welcome pdu, out OzP2PLink existingLink)
        {
            string currentID = link.RemoteStationID;
            string clientIDhandshake = pdu.MyStationID;

            FindLinkForRemoteStation(clientIDhandshake, out existingLink);

            if (existingLink == link)
            {
                OzLogger.Log(link.M.LogSource, LogLevel.Information, "[LinkManager] Link accepted. Sending Welcome Ack. " + link.RemoteEndPoint + ".");
                sendWelcomeAck(link, pdu);
                return true;
            }

            if (existingLink != null)
            {
                return false;
            }

            acceptNewLink(link, pdu);

            return true;
        }


        /// <summary>
        /// The peer accepted our welcome. The address the peer sees for us is stored and offered as
        /// public IP before the registration check, so an ACK for a dropped link still updates it.
        /// The role of the link then picks the handler.
        /// </summary>
        void received_WelcomeMessageAck(OzP fromConn, OzPDU_S2S_WelcomeAck pdu)
        {
            OzP2PLink link = (OzP2PLink)fromConn.Owner;

            link.LocalEndpointPublic = pdu.YourEndpoint;

            updatePublicIPOfPC(pdu.YourEndpoint);
            
            if (linkRemoved(link, "Welcome PDU ACK", pdu.MyStationID))
                return;

            link.requestedID = pdu.MyStationID;

            if (link.ConnectionSetupType == OzConnectionSetupType.Temporary_Incoming)
            {
                received_WelcomeMessageAckAsServer(link, pdu);
            }
            else
            {
                received_WelcomeMessageAckAsClient(link, pdu);
            }
        }

        void updatePublicIPOfPC(string publicEndpoint)
        {
            string protocol;
            string host;
            string port;
            CyneTraStrings.GetProtocolHostPort(publicEndpoint, out protocol, out host, out port);
            if (!CyneTraStrings.IsValidIP(host))
                return;

            if (CyneTraStrings.IsLocalIP(host))
                return;

            OzFeatureMyComputer.Instance.RegisterPublicIP(host);

        }

        /// <summary>
        /// When the peer confirms the ID this client dialled, the link is finalized at once.
        /// Otherwise any other link already holding the confirmed ID is merged into this one and
        /// removed, and this link takes the ID. When no other link holds it, RemoteStationID stays
        /// as it was, and the renamed event still reports both IDs.
        /// </summary>
        void received_WelcomeMessageAckAsClient(OzP2PLink link, OzPDU_S2S_WelcomeAck pdu)
        {
            OzLogger.Log(M.LogSource, LogLevel.Information, "[LinkManager] Welcome ack received as client. " + link.RemoteStationID);

            if (link.RemoteStationID == link.requestedID) // Nothing to do
            {
                finalizeP2PConnectionSetup(link, pdu);
                return;
            }
            OzLogger.Log(M.LogSource, LogLevel.Information, "[LinkManager] Rename requested. " + link.RemoteStationID);


            string oldID = link.RemoteStationID;

            OzP2PLink connectionToKill;
            if (FindLinkForRemoteStation(link.requestedID, out connectionToKill))
            {

                OzLogger.Log(new OzLogSource[] { M.LogSource, link.LogSource }, LogLevel.Information, "   ", "[Handshake In / remove] Connection will be removed " + link.requestedID + ".");

                // Merging first drains the other link's queue; base.Remove below reaches
                // MasterRemove, whose cleanupMessageQueue would otherwise report those PDUs as
                // failed.
                mergeConnection(oldID, connectionToKill, link);
                base.Remove(connectionToKill);
                // Renamed only after the other link is gone, so a lookup by this ID does not see
                // two links at once.
                link.RemoteStationID = link.requestedID;

                OzLogger.Log(new OzLogSource[] { M.LogSource, link.LogSource }, LogLevel.Information, "   ", "[Handshake In / remove] Connection removed. " + link.requestedID + ".");

            }
            OzLogger.Log(M.LogSource, LogLevel.Information, "[LinkManager] Calling on station renamed. " + link.RemoteStationID);
            CallOnP2PStationRenamed(new OzP2PStationsRenamedArgs(oldID, link.requestedID));
            finalizeP2PConnectionSetup(link, pdu);
            return;
        }

        /// <summary>
        /// Drains the queue kept under the removed link's station ID, replaces
        /// oldIDOfConnectionToKill inside each data PDU's ToStation with the kept link's current
        /// RemoteStationID and sends it through mySend on the current thread. Non-data PDUs in that
        /// queue are dropped.
        /// </summary>
        void mergeConnection(string oldIDOfConnectionToKill, OzP2PLink connectionToKill, OzP2PLink connectionToKeep)
        {
            var q = OzLinkMessageQueueManager.Instance.getQAndClear(connectionToKill.RemoteStationID);
            foreach (OzPDU_S2S ps2s in q)
            {
                if (ps2s is OzPDU_S2S_Data)
                {
                    ((OzPDU_S2S_Data)ps2s).ToStation = ((OzPDU_S2S_Data)ps2s).ToStation.Replace(oldIDOfConnectionToKill, connectionToKeep.RemoteStationID);
                    mySend(connectionToKeep.RemoteStationID, ps2s);
                }
            }
        }

        /// <summary>
        /// Do not rely on this event. Better avoid it.
        /// </summary>
        public event EventHandler<OzP2PStationsRenamedArgs> OnStationRenamed;
        private void CallOnP2PStationRenamed(OzP2PStationsRenamedArgs args)
        {
            OnStationRenamed.Raise(this, args);
        }

        /// <summary>
        /// Rules for two links claiming one station: both incoming means the new one is kept; the
        /// new one having higher priority and being younger than 60 seconds means the existing one
        /// is kept; otherwise the new one is kept. Example: new 900 against existing 400 at age 10s
        /// drops the new link with a NACK; at age 70s, or with new priority 300, the existing link
        /// is removed instead.
        /// </summary>
        void destroyLowerPriorityLink(OzP2PLink link, OzPDU_S2S_Welcome pdu, OzP2PLink existinglink)
        {
            if (existinglink.ConnectionSetupType == OzConnectionSetupType.Temporary_Incoming && link.ConnectionSetupType == OzConnectionSetupType.Temporary_Incoming)
            {
                destroyExisting_KeepNew(link, pdu, existinglink);
                return;
            }

            if (link.Priority > existinglink.Priority && link.IsYoungerThenSeconds(TIMEOUT_UseOriginalLink))
            {
                destroyNewLink_KeepExisting(link, pdu, existinglink);
                return;
            }

            destroyExisting_KeepNew(link, pdu, existinglink);
            return;
        }

        /// <summary>
        /// The existing link is removed first, so after the rename only one link holds the claimed
        /// ID. Its MasterRemove reports the data queued under that ID as failed rather than moving
        /// it to the new link.
        /// </summary>
        void destroyExisting_KeepNew(OzP2PLink link, OzPDU_S2S_Welcome pdu, OzP2PLink existinglink)
        {
            OzLogger.Log(LogSource, LogLevel.Warning, "[LinkManager] Duplicate. Keeping new link. " + link.ConnectionSetupType + ". " + link.RemoteStationID);

            // duplicate link, remove and keep new one, because it will handle all the necessary 
            Remove("Duplicate links. Old link destroyed.", existinglink);
            acceptNewLink(link, pdu);
            return;
        }

        /// <summary>
        /// The NACK goes out before Remove, which detaches the link's connection; SendDataToConn
        /// with no connection would only log and drop it.
        /// </summary>
        void destroyNewLink_KeepExisting(OzP2PLink link, OzPDU_S2S_Welcome pdu, OzP2PLink existinglink)
        {

            OzLogger.Log(LogSource, LogLevel.Warning, "[LinkManager] Duplicate. Keeping existing link. " + link.ConnectionSetupType + ". " + link.RemoteStationID);

            sendWelcomeNack(link, pdu, "Duplicate connection");
            Remove("Duplicate destroyed. Lower priority link is new link. ", link);
        }

        /// <summary>
        /// Replaces the link's current name, for incoming links the "Undefined_" placeholder, with
        /// the ID the peer claimed, then confirms it.
        /// </summary>
        void acceptNewLink(OzP2PLink link, OzPDU_S2S_Welcome pdu)
        {
            string newID = pdu.MyStationID;
            string oldID = link.RemoteStationID;
            OzLogger.Log(link.M.LogSource, LogLevel.Information, "[LinkManager] Link rename requsted from " + oldID + " to " + newID + ". (" + link.RemoteEndPoint + ").");

            OzLogger.Log(M.LogSource, LogLevel.Information, "[Handshake In / Rename request] Station rename request from " + oldID + " to " + newID + ". (" + link.RemoteEndPoint + ").");

            link.RemoteStationID = newID;

            sendWelcomeAck(link, pdu);
        }

        /// <summary>
        /// The receiving side removes its link on a DUP (received_WelcomeMessageDup), whatever its
        /// role.
        /// </summary>
        void sendWelcomeDup(OzP2PLink link, OzPDU_S2S_Welcome pdu)
        {
            var toSend = new OzPDU_S2S_WelcomeDup(pdu.ID, OzFeatureMyComputer.StationID, link.RemoteStationID);
            SendDataToConn(link.Connection, toSend);
        }

        /// <summary>
        /// Only a welcome without a protocol version is refused here; the NACK reason "Version
        /// outdated" is the string unsupportedVersionMessageReceived checks for on the other side.
        /// </summary>
        bool rejectOldUnsupportedVersion_SendNack(OzP2PLink link, OzPDU_S2S_Welcome pdu)
        {
            if (isQualifiedVersion(link, pdu))
                return false;

            OzLogger.Log(link.M.LogSource, LogLevel.Information, "[LinkManager] Rejecting connection. Old, unsupported version. " + link.RemoteEndPoint + ".");
            // this link should not be fed with data from upper layers nor it's queue should be feeded
            link.RelevantForUpperLayers = false;
            // The NACK must go out before Remove detaches the connection.
            sendWelcomeNack(link, pdu, "Version outdated");
            Remove("Unsupported remote version", link);

            return true;
        }

        /// <summary>
        /// Every NACK counts against the remote host in the firewall table. The NACK names the link
        /// by its current RemoteStationID, which on an incoming link may still be the placeholder.
        /// </summary>
        void sendWelcomeNack(OzP2PLink p2pLinkToRename, OzPDU_S2S_Welcome pduWithNewConnectionId, string reason)
        {
            registerInFirewallBlockList(p2pLinkToRename.RemoteEndPoint);

            OzPDU_S2S_WelcomeNAck toSend = new OzPDU_S2S_WelcomeNAck(pduWithNewConnectionId.ID, OzFeatureMyComputer.StationID, p2pLinkToRename.RemoteStationID, reason);
            SendDataToConn(p2pLinkToRename.Connection, toSend);
        }


        /// <summary>
        /// A different version is only logged; the link is refused only when the version is
        /// missing. A non-empty string that Version cannot parse throws, and myReceiveNow logs it,
        /// so the welcome is not processed. Example: "10.1.0" against a local 10.2 logs a warning
        /// and returns true.
        /// </summary>
        bool isQualifiedVersion(OzP2PLink connectionToRename, OzPDU_S2S_Welcome pduWithNewConnectionId)
        {
            if (!string.IsNullOrEmpty(pduWithNewConnectionId.ProtocolVersion) && new Version(pduWithNewConnectionId.ProtocolVersion) != OzFeatureMyComputer.MasterVersion)
            {
                OzLogger.Log(M.LogSource, LogLevel.Warning, "[Handshake In] Ozeki 10 version missmatch on connection " + connectionToRename.RemoteStationID + ". Local Ozeki Version: " + OzFeatureMyComputer.MasterVersion.ToString(3) + ". Remote Ozeki version: " + pduWithNewConnectionId.ProtocolVersion + ". Time for an upgrade?");
            }

            if (string.IsNullOrEmpty(pduWithNewConnectionId.ProtocolVersion))
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "[Handshake In] Remote client version is not supported. Disconnecting remote client " + connectionToRename.RemoteStationID + ".");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clearing relevance keeps OnLinkLost to one raise per completed handshake.
        /// </summary>
        private void finalizeP2PConnectionSetup_Failed(OzP2PLink p2pLink)
        {
            p2pLink.RelevantForUpperLayers = false;
        }

        /// <summary>
        /// Order: the link becomes Connected with the peer's public key, turns relevant for upper
        /// layers and has its age reset; queued data is then handed to SendData, and only after
        /// that is the establishment reported.
        /// </summary>
        void finalizeP2PConnectionSetup(OzP2PLink link, OzPDU_S2S_WelcomeAck pdu)
        {
            OzLogger.Log(M.LogSource, LogLevel.Information, "[LinkManager] Finalizing link setup. " + link.RemoteStationID);

            link.ConnectionState = OzConnectionState.Connected;
            link.RemoteStationPublicKey = pdu.MyPublicKey;
          
            link.RelevantForUpperLayers = true;
            link.ResetAge();

            myP2PConnectionEstablishedSendQueuedData(link);

            reportConnectionEstablished(link, pdu);
        }

        /// <summary>
        /// Reported through the same thread module that raises the lost events, rather than on the
        /// receive thread that is handling the ACK.
        /// </summary>
        void reportConnectionEstablished(OzP2PLink link, OzPDU_S2S_WelcomeAck pdu)
        {
            _connectionEventReportThread.RunJobSync("OzLinkManager/ReportConnectionEstablished", () =>
            {
                OzLogger.Log(M.LogSource, LogLevel.Information, "[LinkManager] Calling connection established. " + link.RemoteStationID);
                CallOnP2PConnectionEstablished(link, pdu.MyPublicKey);
                OzLogger.Log(M.LogSource, LogLevel.Information, "[LinkManager] Calling connection established completed. " + link.RemoteStationID);
            });
        }

        /// <summary>
        /// Event arises when P2P connection is established in either way
        /// </summary>
        public event EventHandler<OzP2PConnectionEstablishedArgs> OnLinkEstablished;
        /// <summary>
        /// Refreshes DateCreated and the state again, so they hold when OnLinkEstablished
        /// subscribers read the link.
        /// </summary>
        private void CallOnP2PConnectionEstablished(OzP2PLink p2pLink, string pub)
        {
            if (p2pLink == null) return;

            p2pLink.DateCreated = OzDateTime.Now;
            p2pLink.ConnectionState = OzConnectionState.Connected;

            OnLinkEstablished.Raise(this, new OzP2PConnectionEstablishedArgs(p2pLink.RemoteStationID, p2pLink.RemoteEndPoint, pub, p2pLink.ConnectionSetupType));
        }

        /// <summary>
        /// On the server the ACK must confirm the name already accepted from the client's welcome.
        /// A different requested ID means no matching welcome was accepted, so the connection is
        /// dropped; the link itself is left to the disconnect handling or the timeout job.
        /// </summary>
        void received_WelcomeMessageAckAsServer(OzP2PLink link, OzPDU_S2S_WelcomeAck pdu)
        {
            OzLogger.Log(M.LogSource, LogLevel.Information, "[LinkManager] Welcome ack received as server. " + link.RemoteStationID);


            if (link.RemoteStationID == link.requestedID) // Nothing to do
            {
                finalizeP2PConnectionSetup(link, pdu);
                return;
            }

            OzLogger.Log(M.LogSource, LogLevel.Error, "[Handshake In / Unexpected ack] Station handshake without welcome? " + link.RemoteStationID + "; requested ID: " + link.requestedID + ". (" + link.RemoteEndPoint + "). Closing connection.");

            link.Connection.Disconnect("[LinkManager] Station handshake without welcome");
            return;
        }

        #endregion

        #region Receive Server Connection
        void LocalServer_OnConnectionRegistered(object sender, OzConnEventArgs e)
        {
            OzP clientProtocol = (OzP)e.ConnHandler;

            // local server received connection
            if (clientProtocol.LayerBelowToTheBottom.Incoming != true) return;

            string endpoint = clientProtocol.LayerBelowToTheBottom.ProtocolName.ToLower() + "://" + clientProtocol.LayerBelowToTheBottom.RemoteEndPoint;

            OzLogger.Log(M.LogSource, LogLevel.Information, "[LinkManager] Incomming connection from " + endpoint + ". My endpoint is " + clientProtocol.LocalEndPoint);

            // Handlers are attached before the link is added, so connection events for it reach
            // this manager from the start.
            subscribeForConnEvents(clientProtocol);

            AddLink_Server("Undefined_" + CyneTraStrings.RandomString(), endpoint, clientProtocol);

        }

        /// <summary>
        /// Adds a server P2P link 
        /// </summary>
        /// <param name="remoteStationID">Station ID</param>
        /// <param name="remoteEndpoint">endpoint of the remote station</param>
        /// <param name="conn">Existing connnection of the remote station</param>
        /// <returns></returns>
        private OzP2PLink AddLink_Server(string remoteStationID, string remoteEndpoint, OzP conn = null)
        {
            // conn is dereferenced right away despite its null default; the one caller here always
            // passes the registered connection. Setting Owner lets every handler map a connection
            // back to its link.
            OzP2PLink p2pLink = new OzP2PLink(OzConnectionSetupType.Temporary_Incoming, remoteStationID, remoteEndpoint);
            conn.Owner = p2pLink;
            p2pLink.Connection = conn;
            string item_ID;
            MasterAdd(p2pLink, OzUpdateEventType.Added, out item_ID);

            return p2pLink;
        }
        #endregion

        #region Receive Client connection
        void myConnectionConnected_AsServer(OzP conn)
        {
            OzLogger.Log(M.LogSource, LogLevel.Information, "[LinkManager] Connected incoming connection from " + conn.RemoteEndPoint + ". My endpoint is: " + conn.LocalEndPoint);

            try
            {
                // Owner is cast without a check; any exception in this block is logged rather than
                // thrown to the connection.
                OzP2PLink link = (OzP2PLink)conn.Owner;

                OzP2PLink linkInList;
                // Goes on only when the link is still registered under its ID, is the one found
                // for that ID and still owns this connection; otherwise the connection is stale
                // and is cleaned up.
                if (!FindLinkForRemoteStation(link.RemoteStationID, out linkInList) || linkInList != link || link.Connection != conn)
                {
                    OzLogger.Log(this.LogSource, LogLevel.Error, "[LinkManager] Disconnecting. Deleted connection. The owner link was removed." + link.RemoteStationID);

                    link.Connection = conn; // We need this, so we can clear the queue
                    cleanupLink(link);
                    return;
                }


                // The server side does not send a welcome here; it waits for the client's welcome,
                // and received_WelcomeMessage answers it.
                link.ResetAge();
                link.ConnectionState = OzConnectionState.Connecting;
            }
            catch (Exception ex)
            {
                OzLogger.Log(this.LogSource, LogLevel.Error, "[LinkManager] Error handling server connection event." + conn.LayerBelowToTheBottom.RemoteEndPoint + ". " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Gets an OzP2PLink object using the remote station's ID
        /// </summary>
        /// <param name="stationID">Station ID</param>
        /// <returns>OzP2PLink</returns>
        public OzP2PLink GetLink(string stationID)
        {
            // Null when no link has the ID; otherwise the first match from
            // FindLinkForRemoteStation.
            OzP2PLink foundLink;
            if (FindLinkForRemoteStation(stationID, out foundLink))
                return foundLink;

            return null;
        }
        
        #region Handshake Out
        #region Client setup

        protected virtual void setupLogging()
        {
            // Virtual and called from the constructor, so an override runs before any derived
            // constructor body. Writes to its own file under "P2P" and is kept out of the syslog.
            M.LogSource = OzLogSource.Create("P2P links");
            OzLogConsumerFile.CreateLogFile(M.LogSource, Path.Combine("P2P","P2P links"));
            OzSystemLogger.ExcludeFromSyslog(M.LogSource);
            OzLogger.Log(LogSource, LogLevel.Information, "------------- [Linkmanager] Boot -------------");
        }
        /// <summary>
        /// Checks preconditions, marks a Disconnected link Connecting, applies the ten-second
        /// throttle and then opens the connection on the connection thread. A throttled link is
        /// left in the Connecting state, so mySend queues data for it.
        /// </summary>
        private void requestClientConnectionSetup(OzP2PLink link)
        {
            OzThreadModule connectionthread;
            if (!IsConnectionSetupPossible(link, out connectionthread)) return;
            if (link.ConnectionState == OzConnectionState.Disconnected) link.ConnectionState = OzConnectionState.Connecting;

            if (!canConnect(link.RemoteEndPoint)) return;

            connectionthread.RunJobAsync("OzP2PLinkManager/RequestConnectTo/" + link.RemoteEndPoint, () =>
            {
                setupClientConnection(link);
            });
        }
        /// <summary>
        /// Refuses an empty endpoint or one containing "dynamic", "publicip" or "privateip", a
        /// missing station ID, and a stopped manager; each refusal raises the connection-lost
        /// events. The thread field is read once into connectionthread, so the caller keeps a
        /// reference even if Stop clears the field afterwards.
        /// </summary>
        private bool IsConnectionSetupPossible(OzP2PLink link, out OzThreadModule connectionthread)
        {
            connectionthread = null;
            if (string.IsNullOrEmpty(link.RemoteEndPoint) || link.RemoteEndPoint.Contains("dynamic") || link.RemoteEndPoint.Contains("publicip") || link.RemoteEndPoint.Contains("privateip"))
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "[LinkManager] Remote endpoint is not defined");
                CallOnP2PConnectionLost(link);
                return false;
            }
            if (string.IsNullOrEmpty(link.RemoteStationID))
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "[LinkManager] Remote station ID is not defined");
                CallOnP2PConnectionLost(link);
                return false;
            }

            connectionthread = _connectionEventReportThread;

            if (_stopped || connectionthread == null)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "[LinkManager] Connection thread is not available");
                CallOnP2PConnectionLost(link);
                return false;
            }
            return true;
        }

        /// <summary>
        /// ConnectionSetupLock keeps two setup jobs for the same link from creating or connecting
        /// its connection at the same time.
        /// </summary>
        void setupClientConnection(OzP2PLink link)
        {
            lock (link.ConnectionSetupLock)
            {
                OzP conn;

                if (!setupConnection_IsPossible(link, out conn)) return;

                // Restarts the welcome count for the new connection, so the next welcome takes the
                // first-welcome path.
                link.welcomeReceived = 0;

                if (link.ConnectionSetupType == OzConnectionSetupType.Dynamic_Client)
                {
                    // Dynamic_Client connections are opened through the keep-alive layer, which is
                    // used without a null check.
                    conn.Stack.FindLayerByType<OzP_KeepAlive>().ConnectManaged();
                    return;
                }

                conn.Connect();
            }
        }

        private bool setupConnection_IsPossible(OzP2PLink link, out OzP conn)
        {
            conn = null;

            // A connection already Connecting or Connected means no new one is started.
            if (isProtocolConnectingOrConnected(link)) // does this link have any connections?
                return false;

            conn = getOrCreateConnForP2PLink(link);
            if (conn == null)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "[LinkManager] Cannot create protocol link for connection. " + link.RemoteStationID + " " + link.RemoteEndPoint);
                CallOnP2PConnectionLost(link);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks at the transport's own state, not the link's. A connection already Connected is
        /// reused, and its queue is flushed because data may have been queued while setup was in
        /// progress.
        /// </summary>
        private bool isProtocolConnectingOrConnected(OzP2PLink p2pLink)
        {
            OzP conn = p2pLink.Connection;
            if (conn == null) return false;

            if (conn.ConnectionState == OzConnectionState.Connecting)
            {
                OzLogger.Log(M.LogSource, LogLevel.Information, "[LinkManager]"+ OzA_NiceTypeName.Get(p2pLink.ConnectionSetupType) + " to remote is under connection setup (waiting for response). '" + p2pLink.Name + "'. " + p2pLink.RemoteEndPoint);
                return true;
            }
            else if (conn.ConnectionState == OzConnectionState.Connected)
            {
                OzLogger.Log(M.LogSource, LogLevel.Information, "[LinkManager]" + OzA_NiceTypeName.Get(p2pLink.ConnectionSetupType) + " to remote already exists for domain '" + p2pLink.Name + "'. " + p2pLink.RemoteStationID + ", " + p2pLink.RemoteEndPoint);

                // It is possible, that the prior connection was waiting for the queued data to send once the link is connected. 
                // If the link is reused, we have to send the data, forcing the link to reconnect after the data has been sent.

                myP2PConnectionEstablishedSendQueuedData(p2pLink);


                return true;
            }

            return false;
        }

        /// <summary>
        /// An existing connection object is returned as it is, whatever its state; a new stack is
        /// built only when the link has none. The new stack takes the station ID as its ID, its top
        /// layer becomes the link's connection, and both stack and top layer point back to the
        /// link.
        /// </summary>
        private OzP getOrCreateConnForP2PLink(OzP2PLink p2pLink)
        {
            try
            {
                OzP conn = p2pLink.Connection;
                if (conn != null)
                {
                    return conn;
                }

                OzProtocolStack clientStack = createClientLinkToRemoteStation(p2pLink.RemoteEndPoint);

                if (clientStack == null)
                {
                    return null;
                }

                clientStack.ID = p2pLink.RemoteStationID;
                clientStack.LogSource = M.LogSource;
                subscribeForConnEvents(clientStack.LayerTop);

                conn = clientStack.LayerTop;
                conn.Owner = p2pLink;
                conn.Stack.Owner = p2pLink;
                p2pLink.Connection = conn;
                return conn;
            }
            catch (Exception ex)
            {
                // Any exception while building the stack is logged and turned into null, which
                // makes the caller raise the lost events.
                OzLogger.Log(OzFeatureP2PTransport.Instance.LogSource, LogLevel.Error, "[LinkManager] Could not create P2PLink. " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The base version builds nothing, so without an override every client setup ends in
        /// "Cannot create protocol link".
        /// </summary>
        protected virtual OzProtocolStack createClientLinkToRemoteStation(string remoteEndpoint)
        {
            return null;
        }
        /// <summary>
        /// Drains the station's queue and resubmits each PDU through SendData, so it passes the
        /// send thread and mySend's state checks again and may be queued again if the link is not
        /// connected yet.
        /// </summary>
        private void myP2PConnectionEstablishedSendQueuedData(OzP2PLink p2pLink)
        {
            var q = OzLinkMessageQueueManager.Instance.getQAndClear(p2pLink.RemoteStationID);

            foreach (OzPDU_S2S pdu in q)
            {
                SendData(p2pLink.RemoteStationID, pdu);
            }
        }
        #endregion
        #endregion


        /// <summary>
        /// Enable listener
        /// </summary>
        public void StartListen()
        {
            // Connects each server that createListener put in LocalServers;
            // LocalServer_OnConnected then raises OnTransportReady.
            foreach (var server in LocalServers)
            {
                server.Connect();
            }
        }

        #region P2P Destroy
        /// <summary>
        /// Destroys local endpoint
        /// </summary>
        private void stopListener()

        {
            // Handlers are detached before each Disconnect, so the server's own disconnect events
            // are not handled while shutting down.
            OzLogger.Log(M.LogSource, LogLevel.Information, "[LinkManager] Disabling P2P subsystem. (ID: " + ID + ")");

            if (LocalServers == null) return;
            if (LocalServers.Count == 0) return;

            foreach (OzP server in LocalServers)
            {
                unsubscribeFromLocalServerEvents(server);
                server.Disconnect();
            }
        }

        /// <summary>
        /// Subscribes on OzP server events
        /// </summary>
        /// <param name="server"></param>
        protected void subscribeForLocalServerEvents(OzP server)
        {
            // For subclasses to call from createListener. The server is cast to OzProtocolStack
            // and its keep-alive layer is used unchecked, so a server without either throws here.
            server.OnConnected += LocalServer_OnConnected;
            server.OnDisconnected += LocalServer_OnDisconnected;

            server.ClientManager.OnConnectionRegistered += LocalServer_OnConnectionRegistered;
            server.ClientManager.OnClientDisconnected += LocalServer_OnClientDisconnected;

            ((OzProtocolStack)server).FindLayerByType<OzP_KeepAlive>().KeepAliveTimer.OnSubmitKeepalive +=
                LocalServer_KeepAliveTimer_OnSubmitKeepalive;

        }

        /// <summary>
        /// Unsubscribes from local P2P server
        /// </summary>
        /// <param name="server"></param>
        private void unsubscribeFromLocalServerEvents(OzP server)
        {
            // Must detach exactly the handlers attached in subscribeForLocalServerEvents.
            server.OnConnected -= LocalServer_OnConnected;
            server.OnDisconnected -= LocalServer_OnDisconnected;
            server.ClientManager.OnConnectionRegistered -= LocalServer_OnConnectionRegistered;
            server.ClientManager.OnClientDisconnected -= LocalServer_OnClientDisconnected;
            ((OzProtocolStack)server).FindLayerByType<OzP_KeepAlive>().KeepAliveTimer.OnSubmitKeepalive -=
                LocalServer_KeepAliveTimer_OnSubmitKeepalive;

        }


        void LocalServer_OnConnected(object sender, OzConnEventArgs e)
        {
            OzLogger.Log(M.LogSource, LogLevel.Information, "[LinkManager] Setting up P2P subsystem (" + e.ConnHandler + ").");

            // A server coming up is the only place OnTransportReady is raised.
            CallOnTransportReady();
        }

        public event EventHandler OnTransportReady;
        void CallOnTransportReady()
        {
            OnTransportReady.Raise(this, new EventArgs());
        }
        public bool IsTransportReady()
        {
            // Reflects only whether Start has run, not whether any server is connected.
            return !_stopped;
        }

        #endregion

        #region Link creation

        /// <summary>
        /// Tells P2P system to create a link towards remote station.
        ///
        /// If link exists, it will recreate it if it is disconnected.
        /// If link exists, it will accept the link to be made, if a connected link exists.
        /// 
        /// </summary>
        /// <param name="remoteStationID">The ID of the station we want to talk to</param>
        /// <param name="remoteEndpoint">The remote endpoint of the other party. This value should be formatted by the transport plugin, which should match the RemoteStationID</param>
        public void CreateClientLink(string remoteStationID, string remoteEndpoint)
        {
            // Empty station ID or endpoint is logged and ignored, with no event raised.
            if (string.IsNullOrEmpty(remoteStationID) || string.IsNullOrEmpty(remoteEndpoint))
            {
                string msg = "[LinkManager] Link creation requested with empty details." + (string.IsNullOrEmpty(remoteStationID) ? " No remote station ID." : "") + (string.IsNullOrEmpty(remoteEndpoint) ? " No remote endpoint." : "");

                OzLogger.Log(LogSource, LogLevel.Information, msg);
                return;
            }

            // Locking on the manager makes lookup and creation one step against concurrent
            // CreateClientLink calls and the timeout job, which locks the same object.
            lock (this)
            {
                OzP2PLink link;
                if (FindLinkForRemoteStation(remoteStationID, out link))
                {
                    recreateExistingLink(remoteStationID, remoteEndpoint, link);
                    return;
                }

                findOrCreateClientLink(remoteStationID, remoteEndpoint);
            }
        }

        /// <summary>
        /// Cases for a link already holding the ID: outgoing and connected raises OnLinkEstablished
        /// again; outgoing and neither connected nor connecting is removed and rebuilt; outgoing
        /// and connecting does nothing; incoming raises OnLinkEstablished; Dynamic_Client asks for
        /// a new connection setup. Only the rebuilt case uses the new remoteEndpoint.
        /// </summary>
        private void recreateExistingLink(string remoteStationID, string remoteEndpoint, OzP2PLink link)
        {
            OzLogger.Log(this.LogSource, LogLevel.Information, "[LinkManager] Reconnecting link to " + remoteStationID + ", " + remoteEndpoint);

            if (link.ConnectionSetupType == OzConnectionSetupType.Temporary_Outgoing && link.ConnectionState == OzConnectionState.Connected)
            {
                OzLogger.Log(M.LogSource, LogLevel.Information, "[LinkManager] Client link not created, because an outgoing connected link with the same station ID is found to " + remoteStationID + ", " + remoteEndpoint);
                OnLinkEstablished.Raise(this, new OzP2PConnectionEstablishedArgs(remoteStationID, link.RemoteEndPoint, link.RemoteStationPublicKey, link.ConnectionSetupType));
            }
            else if (link.ConnectionSetupType == OzConnectionSetupType.Temporary_Outgoing && link.ConnectionState != OzConnectionState.Connecting) // outgoing, but not connected
            {
                OzLogger.Log(M.LogSource, LogLevel.Information, "[LinkManager] Client link will be created, because an outgoing temporary NOT connected link with the same station ID is found to " + remoteStationID + ", " + remoteEndpoint);
                Remove("[LinkManager] New link will be created", link);

                findOrCreateClientLink(remoteStationID, remoteEndpoint);
            }
            else if (link.ConnectionSetupType == OzConnectionSetupType.Temporary_Incoming) // incoming, waiting response
            {
                OzLogger.Log(M.LogSource, LogLevel.Information, "[LinkManager] Client link not created, because an incoming link with the same station ID is found to " + remoteStationID + ", " + remoteEndpoint);
                OnLinkEstablished.Raise(this, new OzP2PConnectionEstablishedArgs(remoteStationID, link.RemoteEndPoint, link.RemoteStationPublicKey, link.ConnectionSetupType));
            }
            else if (link.ConnectionSetupType == OzConnectionSetupType.Dynamic_Client) // Dynamic Links
            {
                requestClientConnectionSetup(link);
            }

        }

        /// <summary>
        /// This function is used to create a link,P2P protocol will convert it to Temporary / Permanent depending on sql protocol settings
        /// </summary>
        /// <param name="remoteStationId"></param>
        /// <param name="remoteEndpoint"></param>
        /// <returns></returns>
        OzP2PLink findOrCreateClientLink(string remoteStationId, string remoteEndpoint)
        {
            // A new link is always created; lookup of an existing one happens in CreateClientLink.
            OzLogger.Log(this.LogSource, LogLevel.Information, "[LinkManager] Creating new P2P link to " + remoteStationId + ", " + remoteEndpoint);

            OzP2PLink createdplp2p = AddLink_Client(remoteStationId, remoteEndpoint);
            requestClientConnectionSetup(createdplp2p);
            return createdplp2p;
        }

        OzP2PLink AddLink_Client(string remoteStationID, string remoteEndpoint)
        {

            // The new link is built before the removal below, which only affects links already
            // registered.
            OzP2PLink link = new OzP2PLink(OzConnectionSetupType.Temporary_Outgoing, remoteStationID, remoteEndpoint);

            // Every registered link with this station ID is removed first, raising its lost
            // events, so the new link is the only one with the ID.
            removeLinksForRemoteStationID("Rename from undefined ID", remoteStationID);  

            // The upgrade decision is made before MasterAdd announces the link.
            upgradeLinkToPermenant(link);

            string item_ID;
            MasterAdd(link, OzUpdateEventType.Added, out item_ID);

            return link;
        }
        #endregion

        /// <summary>
        /// Closes the link immidiately!
        /// </summary>
        /// <param name="stationID">Remote station ID of the link to be closed.</param>
        /// <param name="reason">Reason to record for closing the link.</param>
        public void CloseLink(string stationID, string reason)
        {
            // Closes only the first link with this ID; removeLinksForRemoteStationID removes all
            // of them.
            OzP2PLink foundLinkForRemote;
            if (!FindLinkForRemoteStation(stationID, out foundLinkForRemote))
                return;

            Remove(reason, foundLinkForRemote);
        }

        private void removeLinksForRemoteStationID(string reason, string RemoteStationID)
        {
            // Every link carrying the ID is removed with the same reason.
            List<OzP2PLink> remove = this.Select().Where((link) => link.RemoteStationID == RemoteStationID).Query();
            if (remove.Count == 0) return;

            foreach (OzP2PLink link in remove)
            {
                Remove(reason, link);
            }
        }

        /// <summary>
        /// Closes all links
        /// </summary>
        /// <param name="reason">The reason to record for it</param>
        public void Clear(string reason)
        {
            // The reason is put on every link first, so it is on each link when it is removed.
            foreach (OzP2PLink link in this.Select().Query())
            {
                link.RemoveReason = reason;
            }
            base.Clear();
        }
        /// <summary>
        /// MasterRemove reads RemoveReason for its log line.
        /// </summary>
        private void Remove(string reason, OzP2PLink link)
        {
            link.RemoveReason = reason;
            base.Remove(link);
        }
        /// <summary>
        /// Every removal of a registered link ends here. A link not in the manager returns false
        /// with nothing cleaned; otherwise the removal is logged, the link is cleaned up and its
        /// lost events are queued, and only then is it dropped from the base collection.
        /// </summary>
        public sealed override bool MasterRemove(OzP2PLink p2pLink, bool raiseEvent, bool DisposeAfterRemove)
        {
            if (!ContainsKey(p2pLink.ID))
                return false;

            if (string.IsNullOrEmpty(p2pLink.RemoveReason))
            {
                OzLogger.Log(M.LogSource, LogLevel.Information, "[LinkManager] P2PLink removed for (" + p2pLink.RemoteStationID + ", " + p2pLink.RemoteEndPoint + ").");
            }
            else
            {
                OzLogger.Log(M.LogSource, LogLevel.Information, "[LinkManager] P2PLink removed for (" + p2pLink.RemoteStationID + ", " + p2pLink.RemoteEndPoint + "). Reason: " + p2pLink.RemoveReason);
            }

            cleanupLinkBeforeRemove(p2pLink);

            return base.MasterRemove(p2pLink, raiseEvent, DisposeAfterRemove);
        }

        /// <summary>
        /// Cleans up first, so the link is already Disconnected and detached when the lost events
        /// are queued.
        /// </summary>
        private void cleanupLinkBeforeRemove(OzP2PLink link)
        {
            cleanupLink(link);
            CallOnP2PConnectionLost(link);
        }

        /// <summary>
        /// Unsubscribing stops late events from the old connection from reaching this manager.
        /// Queued data is failed before DetachConnection.
        /// </summary>
        private void cleanupLink(OzP2PLink link)
        {
            link.ConnectionState = OzConnectionState.Disconnected;
            unsubscribeFromConnEvents(link.Connection);
            cleanupMessageQueue(link);
            link.DetachConnection();
        }

        /// <summary>
        /// The queue is keyed by station ID, so it is cleared for every link sharing that ID. Only
        /// data PDUs are reported as failed; other queued PDUs are discarded.
        /// </summary>
        private void cleanupMessageQueue(OzP2PLink p2pLink)
        {
            var q = OzLinkMessageQueueManager.Instance.getQAndClear(p2pLink.RemoteStationID);
            foreach (OzPDU_S2S ps2s in q)
            {
                if (ps2s is OzPDU_S2S_Data)
                    submitFailed(p2pLink.RemoteStationID, (OzPDU_S2S_Data)ps2s, "Data not sent because of connection failure.");
            }
        }


        #region Connection event subscription
        /// <summary>
        /// Incoming and outgoing connections get the same handlers;
        /// Protocol_OutgoingClient_OnConnected sorts them by direction. Communication logging is
        /// enabled and the keep-alive hook is attached. Any exception gives null, and no caller
        /// here checks the result.
        /// </summary>
        private OzP subscribeForConnEvents(OzP conn)
        {
            try
            {
                conn.OnConnected += Protocol_OutgoingClient_OnConnected;
                conn.OnDisconnected += protocol_OnDisconnected;
                
                conn.OnDataReceived += Client_OnDataReceived;
                conn.OnSubmitFailed += Conn_OnSubmitFailed;
                conn.OnSubmitSuccessful += Conn_OnSubmitSuccessful;

                conn.Config.CanLogCommunication = true;
                setupKeepaliveTimer(conn);
                return conn;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Null-tolerant and swallows exceptions, because cleanup can run for links whose
        /// connection is already gone.
        /// </summary>
        private void unsubscribeFromConnEvents(OzP conn)
        {
            try
            {
                if (conn == null) return;
                conn.OnConnected -= Protocol_OutgoingClient_OnConnected;
                conn.OnDisconnected -= protocol_OnDisconnected;
                conn.OnDataReceived -= Client_OnDataReceived;
                conn.OnSubmitFailed -= Conn_OnSubmitFailed;
                conn.OnSubmitSuccessful -= Conn_OnSubmitSuccessful;
                destroyKeepaliveTimer(conn);

            }
            catch
            {
            }
        }

        /// <summary>
        /// The bottom layer's Incoming flag decides whether this is a server-side or a client-side
        /// connection.
        /// </summary>
        void Protocol_OutgoingClient_OnConnected(object sender, OzConnEventArgs e)
        {
            OzP conn = (OzP)e.ConnHandler;
            // This is an incoming one, but the events subscribed the same way, so we need this one
            if (conn.LayerBelowToTheBottom.Incoming == true)
            {
                myConnectionConnected_AsServer(conn);
                return;
            }

            myConnectionConnected_AsClient(conn);

        }
        #endregion

        #region Events
        /// <summary>
        /// Raised when data is sent to the remote P2P station
        /// </summary>
        public event EventHandler<OzP2PDataTransmitArgs> OnDataSent;
        void CallOnP2PDataSent(string toStationID, OzPDU_S2S data)
        {
            OzP2PDataTransmitArgs args = new OzP2PDataTransmitArgs(toStationID, data);
            // Raised from Conn_OnSubmitSuccessful, on the thread the connection reports success
            // from.
            OnDataSent.Raise(this, args);
        }

        /// <summary>
        /// Raised when data could not be sent to the remote P2P station
        /// </summary>
        public event EventHandler<OzP2PDataTransmitArgs> OnDataSendFailed;
        void CallOnP2PDataSendFailed(string toStationID, OzPDU_S2S data, string errorMessage)
        {
            OzP2PDataTransmitArgs args = new OzP2PDataTransmitArgs(toStationID, data, errorMessage);
            // Raised both for transport failures and for the sends that mySend and
            // cleanupMessageQueue give up on.
            OnDataSendFailed.Raise(this, args);
        }
        #endregion

        #region Monitoring
        /// <summary>
        /// Gets the current status of a link, including the connection state, management mode, setup type, public key and remote endpoint.
        /// </summary>
        /// <param name="stationID">The stationID of the remote link</param>
        /// <returns>OzConnectionDescription</returns>
        public OzConnectionDescription GetLinkInformation(string stationID)
        {
            // A missing link yields reliability None and nothing else. A Disconnected link keeps
            // the default reliability, and management mode is set only for Dynamic_Client.
            // Example: a Connecting Temporary_Incoming link reports DuringConnectionSetup, its
            // state, setup type, key and endpoint.
            OzConnectionDescription ret = new OzConnectionDescription();
            OzP2PLink foundLink;
            if (!FindLinkForRemoteStation(stationID, out foundLink))
            {
                ret.ConnectionReliability = OzConnectionReliability.None;
                return ret;
            }

            if (foundLink.ConnectionState == OzConnectionState.Connected)
                ret.ConnectionReliability = OzConnectionReliability.Connected;

            if (foundLink.ConnectionState == OzConnectionState.Connecting)
                ret.ConnectionReliability = OzConnectionReliability.DuringConnectionSetup;

            ret.ConnectionMode = OzConnectionMode.P2P;
            ret.ConnectionState = foundLink.ConnectionState;

            if (foundLink.ConnectionSetupType == OzConnectionSetupType.Dynamic_Client)
                ret.ConnectionManagementMode = OzConnectionManagementMode.Dynamic;

            setDesiredState(ret, foundLink);

            ret.ConnectionSetupType = foundLink.ConnectionSetupType;
            ret.PublicKey = foundLink.RemoteStationPublicKey;
            ret.RemoteEndpoint = foundLink.RemoteEndPoint;

            return ret;
        }

        /// <summary>
        /// Fills DesiredState only for a Dynamic_Client link whose connection and keep-alive layer
        /// both exist; otherwise the field keeps its default.
        /// </summary>
        private void setDesiredState(OzConnectionDescription ret, OzP2PLink link)
        {
            if (link.ConnectionSetupType != OzConnectionSetupType.Dynamic_Client) return; // permanent links needs no management - they are always connected

            OzP conn = link.Connection;
            if (conn == null) return;

            OzP_KeepAlive p2pkeepAlive = conn.Stack.FindLayerByType<OzP_KeepAlive>();
            if (p2pkeepAlive == null) return;

            ret.DesiredState = p2pkeepAlive.DesiredConnectionState; // this control will be shown: Connected / Disconnected
        }
        #endregion

        #region keepalive
        /// <summary>
        /// For the listening servers no keep-alive PDU is sent; the timer is told a response came
        /// in as soon as it asks for one.
        /// </summary>
        void LocalServer_KeepAliveTimer_OnSubmitKeepalive(object sender, OzEventArgs<IOzConnectionManagement> e)
        {
            var conn = ((OzP_KeepAlive)sender);

            conn.KeepAliveTimer.KeepAliveResponseReceived();
        }

        /// <summary>
        /// Attaches conn_OnSubmitKeepalive to the keep-alive layer of each link connection; stacks
        /// without that layer get no keep-alives.
        /// </summary>
        void setupKeepaliveTimer(OzP conn)
        {
            OzP_KeepAlive p2pkeepAlive = conn.Stack.FindLayerByType<OzP_KeepAlive>();
            if (p2pkeepAlive == null) return;

            p2pkeepAlive.KeepAliveTimer.OnSubmitKeepalive += conn_OnSubmitKeepalive;
        }

        /// <summary>
        /// Counterpart of setupKeepaliveTimer, called from unsubscribeFromConnEvents.
        /// </summary>
        void destroyKeepaliveTimer(OzP conn)
        {
            OzP_KeepAlive p2pkeepAlive = conn.Stack.FindLayerByType<OzP_KeepAlive>();
            if (p2pkeepAlive == null) return;

            p2pkeepAlive.KeepAliveTimer.OnSubmitKeepalive -= conn_OnSubmitKeepalive;
        }

        /// <summary>
        /// Sends the Keepalive from the top layer straight through SendDataToConn, skipping
        /// mySend's queueing and link-state checks.
        /// </summary>
        void conn_OnSubmitKeepalive(object sender, OzEventArgs<IOzConnectionManagement> e)
        {
            var conn = (OzP)sender;

            var toSend = new OzPDU_S2S_Keepalive();
            SendDataToConn(conn.LayerAboveToTheTop, toSend);
        }

        /// <summary>
        /// Answers with an ack carrying the same ID, refreshes the traffic time and raises
        /// OnLinkFree.
        /// </summary>
        void ProcessKeepAliveReceived(OzP conn, OzPDU_S2S_Keepalive pdu)
        {
            // response for the keepalive
            var ack = new OzPDU_S2S_KeepaliveAck(pdu.ID);
            SendDataToConn(conn, ack);

            var link = (OzP2PLink)conn.Owner;
            link.DateTraffic = OzDateTime.Now;
            CallOnConnectionFree(link);
        }

        /// <summary>
        /// Confirms the keep-alive to its layer and raises OnLinkFree; without a keep-alive layer
        /// nothing happens.
        /// </summary>
        void ProcessKeepAliveAckReceived(OzP fromConn, OzPDU_S2S_KeepaliveAck pdu)
        {
            var p2pkeepAlive = fromConn.Stack.FindLayerByType<OzP_KeepAlive>();
            if (p2pkeepAlive == null) return;
            p2pkeepAlive.KeepAliveResponseOk();

            var link = (OzP2PLink)fromConn.Owner;
            CallOnConnectionFree(link);
        }

        /// <summary>
        /// Raised when a link is free.
        /// </summary>
        public event EventHandler<OzEventArgs<OzP2PLink>> OnLinkFree;
        private void CallOnConnectionFree(OzP2PLink link)
        {
            OnLinkFree.Raise(this, new OzEventArgs<OzP2PLink>(link));
        }
        #endregion



        #region Receive P2P Messages

        /// <summary>
        /// The peer flagged the handshake as a duplicate. After the registration check, the link is
        /// removed in both roles through the single-argument Remove, which sets no reason, so
        /// MasterRemove logs whatever reason the link already carries.
        /// </summary>
        void received_WelcomeMessageDup(OzP fromConn, OzPDU_S2S_WelcomeDup pdu)
        {
            OzP2PLink connectionToRename = (OzP2PLink)fromConn.Owner;

            if (linkRemoved(connectionToRename, "Welcome PDU DUP", pdu.MyStationID))
                return;

            OzLogger.Log(M.LogSource, LogLevel.Information, "[Handshake In] Welcome PDU DUP received from " + pdu.MyStationID + " (" + fromConn.RemoteEndPoint + ").");

            if (connectionToRename.ConnectionSetupType == OzConnectionSetupType.Temporary_Incoming)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "[Handshake Error] Welcome PDU DUP received by server " + pdu.MyStationID + " (" + fromConn.RemoteEndPoint + "). Closing connection.");
                Remove(connectionToRename);

                return;
            }

            // not sure what to do. Just clean the connection up...

            OzLogger.Log(M.LogSource, LogLevel.Error, "[Handshake Error] Welcome PDU DUP received by client " + pdu.MyStationID + " (" + fromConn.RemoteEndPoint + "). Closing connection.");

            Remove(connectionToRename);
        }



        /// <summary>
        /// Tests registration by the link's item ID. An unregistered link is cleaned up once more,
        /// which raises the lost events again, and the PDU is dropped.
        /// </summary>
        bool linkRemoved(OzP2PLink link, string pduName, string remoteStationID)
        {
            if (!this.ContainsKey(link.ID))
            {
                OzLogger.Log(M.LogSource, LogLevel.Information, "[Handshake In] " + pduName + " received from " + remoteStationID + ". This connection no longer exists. Message dropped.");
                cleanupLinkBeforeRemove(link);
                return true;
            }
            return false;
        }

        void sendWelcome(OzP2PLink link)
        {
            // DateCreated is refreshed each time a welcome is sent.
            link.DateCreated = OzDateTime.Now;
            var toSend = new OzPDU_S2S_Welcome(OzFeatureMyComputer.StationID);
            SendDataToConn(link.Connection, toSend);
        }
        #endregion



        #region Data Receive
        private void ReceiveData(OzP connection, OzPDU_S2S data)
        {
            // The field is read once so Stop clearing it between the check and the call cannot
            // cause a null reference; PDUs that arrive while stopped are dropped silently.
            OzThreadModule receiveOnNewThread = _receivethread;
            if (_stopped || receiveOnNewThread == null)
                return;

            receiveOnNewThread.RunJobSync("OzP2PLinkManager/ReceiveData", () =>
            {
                myReceiveNow(connection, data);
            });
        }

        void myReceiveNow(OzP connection, OzPDU_S2S pdu)
        {
            if (connection == null) return;
            if (pdu == null) return;

            try
            {
                // TickCount is an int, and the subtraction below runs unchecked, so the difference
                // stays correct when the counter wraps.
                var start = Environment.TickCount;
                myReceive(connection, pdu);
                var end = Environment.TickCount;

                var elapsedMs = end - start;
                if (elapsedMs > TIMEOUT_NoTraffic)
                {
                    OzLogger.Log(this.LogSource, LogLevel.Warning, "[LinkManager] PDU processing took too long: " + connection.RemoteEndPoint + " -> " + pdu.GetType().Name + ". Time: " + elapsedMs + "ms.");
                }
            }
            catch (Exception ex)

            {
                OzLogger.Log(this.LogSource, LogLevel.Error, "[LinkManager] Error in myreceive while receiveing " + pdu.GetType().Name + " " + ex.Message);
            }
        }

        private void myReceive(OzP conn, OzPDU_S2S pdu)
        {
            // Owner is cast without a check. DateTraffic is updated before any filtering, so even
            // firewall-blocked or dropped PDUs count as traffic for removeIfNoTraffic.
            OzP2PLink link = (OzP2PLink)conn.Owner;
            link.DateTraffic = OzDateTime.Now;
            OzLogSource[] logsource = new OzLogSource[] { M.LogSource, link.LogSource };

            if (isFirewallBlocked(conn.RemoteEndPoint))
            {
                OzLogger.Log(logsource, LogLevel.Warning, "[LinkManager] P2P firewall blocked client " + conn.RemoteEndPoint + ". My endpoint is " + conn.LocalEndPoint + " " + pdu);
                return;
            }


            // Until a welcome has arrived on this link, every other PDU, including ACKs and
            // keep-alives, is dropped; that is why the server echoes a welcome before it sends its
            // ACK.
            if (pdu.Command != OzPDU_S2S_Welcome.CommandID && link.welcomeReceived == 0)
            {
                OzLogger.Log(logsource, LogLevel.Warning, "[LinkManager] Data dropped. Waiting for a welcome on this link... " + conn.RemoteEndPoint + ". My endpoint is " + conn.LocalEndPoint + " " + pdu);
                return;
            }

            // Handshake and keep-alive PDUs are handled here and never reach the upper layers.
            switch (pdu.Command)
            {
                case OzPDU_S2S_Welcome.CommandID:
                    received_WelcomeMessage(conn, (OzPDU_S2S_Welcome)pdu);
                    return;
                case OzPDU_S2S_WelcomeAck.CommandID:
                    received_WelcomeMessageAck(conn, (OzPDU_S2S_WelcomeAck)pdu);
                    return;
                case OzPDU_S2S_WelcomeNAck.CommandID:
                    received_WelcomeMessageNAck(conn, (OzPDU_S2S_WelcomeNAck)pdu);
                    return;
                case OzPDU_S2S_WelcomeDup.CommandID:
                    received_WelcomeMessageDup(conn, (OzPDU_S2S_WelcomeDup)pdu);
                    return;

                case OzPDU_S2S_Keepalive.CommandID:
                    ProcessKeepAliveReceived(conn, (OzPDU_S2S_Keepalive)pdu);
                    return;
                case OzPDU_S2S_KeepaliveAck.CommandID:
                    ProcessKeepAliveAckReceived(conn, (OzPDU_S2S_KeepaliveAck)pdu);
                    return;
            }

            OzP2PLink foundLinkForRemote;
            // Other PDUs are delivered only while the link is still registered under its ID.
            if (!FindLinkForRemoteStation(link.RemoteStationID, out foundLinkForRemote))
            {
                OzLogger.Log(logsource, LogLevel.Warning, "[LinkManager] Cannot receive. This link was removed. " + conn.RemoteEndPoint + ".  " + link.RemoteStationID);
                // The connection is set back on the link so cleanupLink can unsubscribe from it
                // and clear its queue.
                link.Connection = conn;
                cleanupLink(link);
                return;
            }

            // send it to the application layer
            _receivethreadToUpperLayer.RunJobSync("OzP2PLinkManager/ReceiveData", () =>
            {
                CallOnP2PDataReceived(link.RemoteStationID, pdu);
            });
        }

        private void myReceiveLoopbackData(string connectionID, OzPDU_S2S data)
        {
            // Raises OnDataReceived directly on the caller's thread, without the receive threads
            // or the welcome and firewall checks.
            CallOnP2PDataReceived(connectionID, data);
        }

        #endregion

        #region Data Send

        public void SendData(string remoteStationID, OzPDU_S2S data)
        {
            // The thread field is read once against a concurrent Stop. While stopped, the PDU is
            // dropped without a failure event.
            OzThreadModule sendOverThread = _sendthread;
            if (_stopped || sendOverThread == null)
                return;

            sendOverThread.RunJobSync("OzLinkManager/SendData", () =>
            {
                mySend(remoteStationID, data);
            });
        }


        /// <summary>
        /// Goes through link lookup, the link's own state and then the connection's state. Example:
        /// a Connected link whose connection is Connecting again has its data queued; one whose
        /// connection is neither Connected nor Connecting gets a send-failure event for data PDUs.
        /// </summary>
        private void mySend(string remoteStationID, OzPDU_S2S data)
        {
            OzP2PLink p2pLink;
            OzP connCopy;
            if (!findLink(remoteStationID, data, out p2pLink))
                return;

            if (isConnecting(p2pLink, data)) return;
            if (isDisconnected(p2pLink, data, out connCopy)) return;

            if (connCopy.ConnectionState == OzConnectionState.Connected)
            {
                SendDataToConn(connCopy, data);
            }
            else if (connCopy.ConnectionState == OzConnectionState.Connecting)
            {
                OzLogger.Log(this.LogSource, LogLevel.Warning, "[LinkManager] Queueing data, because link is in connecting status: " + p2pLink.RemoteStationID + " Data: " + data);
                OzLinkMessageQueueManager.Instance.AddToQ(p2pLink.RemoteStationID, data);
            }
            else
            {
                submitFailed(remoteStationID, data, "[Data send failed] The connection of the remote station is not connected.");
            }
        }

        /// <summary>
        /// No link for the ID: only data PDUs raise a failure event; other PDUs are only logged.
        /// </summary>
        private bool findLink(string remoteStationID, OzPDU_S2S data, out OzP2PLink p2pLink)
        {
            if (!FindLinkForRemoteStation(remoteStationID, out p2pLink))
            {
                OzLogger.Log(this.LogSource, LogLevel.Warning, "[LinkManager] Send failed. Remote station " + remoteStationID + " is not connected. " + data);
                if (data is OzPDU_S2S_Data)
                {
                    submitFailed(remoteStationID, (OzPDU_S2S_Data)data, "[Data send failed] Remote station " + remoteStationID + " is not connected.");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// While the link is Connecting, keep-alives are discarded and everything else is queued
        /// until finalizeP2PConnectionSetup flushes it.
        /// </summary>
        private bool isConnecting(OzP2PLink p2pLink, OzPDU_S2S data)
        {
            if (p2pLink.ConnectionState == OzConnectionState.Connecting)
            {
                if (data is OzPDU_S2S_Keepalive)
                {
                    return true;
                }

                OzLinkMessageQueueManager.Instance.AddToQ(p2pLink.RemoteStationID, data);
                return true;
            }
            return false;
        }

        private bool isDisconnected(OzP2PLink p2pLink, OzPDU_S2S data, out OzP connCopy)
        {
            // A link without a connection is treated as Disconnected from here on.
            connCopy = p2pLink.Connection;

            if (connCopy == null)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "[LinkManager] Send failed. P2P link is not present. Station: " + p2pLink.RemoteStationID + " Data: " + data);
                p2pLink.ConnectionState = OzConnectionState.Disconnected;
            }

            // A disconnected Dynamic_Client link keeps its data queued for the next connection,
            // while keep-alives are only logged.
            if (p2pLink.ConnectionState == OzConnectionState.Disconnected && p2pLink.ConnectionSetupType == OzConnectionSetupType.Dynamic_Client)
            {
                if (data is OzPDU_S2S_Keepalive)
                {
                    OzLogger.Log(LogSource, LogLevel.Warning, "[LinkManager] Keepalive not possible. Station: " + p2pLink.RemoteStationID);
                }
                else
                {
                    OzLogger.Log(LogSource, LogLevel.Warning, "[LinkManager] Disconnected link. Queuing data. Station: " + p2pLink.RemoteStationID + " Data: " + data);
                    OzLinkMessageQueueManager.Instance.AddToQ(p2pLink.RemoteStationID, data);
                }

                return true;
            }

            // Any other disconnected link fails the send; the link is not removed here.
            if (p2pLink.ConnectionState == OzConnectionState.Disconnected)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "[LinkManager] Data not sent. Disconnected incoming link. Removing link to Station: " + p2pLink.RemoteStationID + " Data: " + data);

                submitFailed(p2pLink.RemoteStationID, data, "[Data send failed] The connection of the remote station is not connected.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps transport success for S2S PDUs to OnDataSent, naming the station that owns the
        /// reporting connection.
        /// </summary>
        private void Conn_OnSubmitSuccessful(object sender, OzPDUTransferEventArgs e)
        {
            OzPDU_S2S data = e.PDU as OzPDU_S2S;
            if (data == null) return;
            OzP2PLink link = (sender as OzP).Owner as OzP2PLink;
            CallOnP2PDataSent(link.RemoteStationID, data);
        }

        /// <summary>
        /// Carries the transport's message as the error text of OnDataSendFailed.
        /// </summary>
        private void Conn_OnSubmitFailed(object sender, OzPDUTransferEventArgs e)
        {
            OzPDU_S2S data = e.PDU as OzPDU_S2S;
            if (data == null) return;
            OzP2PLink link = (sender as OzP).Owner as OzP2PLink;
            CallOnP2PDataSendFailed(link.RemoteStationID, data, e.TransferMessage);
        }

        /// <summary>
        /// Non-data PDUs are ignored, so only data sends are ever reported as failed from here.
        /// </summary>
        private void submitFailed(string toStation, OzPDU_S2S data, string errorMessage)
        {
            OzPDU_S2S_Data dataobj = data as OzPDU_S2S_Data;
            if (dataobj == null) return;
            CallOnP2PDataSendFailed(toStation, dataobj, errorMessage);
        }

        #endregion



        #region Timeout verification
        /// <summary>
        /// Handle of the scheduled cleanup job, kept so stopCleanup can unschedule it.
        /// </summary>
        OzHeartBeatEntry _hbe;

        /// <summary>
        /// Lets a run that starts while another is still working return at once instead of waiting
        /// on the lock.
        /// </summary>
        bool _isTimeoutVerificationInProgress;
        void startCleanup()
        {
            // Runs myDisconnectInactiveConnections every five seconds on the background CPU
            // thread.
            _hbe = OzFeatureBackground.Instance.BackgroundThreadCPUSync.Schedule("OzP2PLinkManager/startInactiveConnectionCleanup", myDisconnectInactiveConnections, TimeSpan.FromSeconds(5), false);
        }
        void stopCleanup()
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUSync.Unschedule(_hbe);
        }

        /// <summary>
        /// Walks every link under the manager lock; an exception ends that pass, is logged, and the
        /// flag is still cleared so the next run goes ahead.
        /// </summary>
        void myDisconnectInactiveConnections()
        {
            if (_isTimeoutVerificationInProgress)
                return;

            lock (this)
            {
                _isTimeoutVerificationInProgress = true;

                try
                {
                    foreach (var node in this.Select().Query())
                    {
                        checkNodeActivity(node);
                    }
                }
                catch (Exception ex)
                {
                    OzLogger.Log(M.LogSource, LogLevel.Error, "Error during timeout verification. " + ex.Message);
                }
                _isTimeoutVerificationInProgress = false;
            }
        }

        /// <summary>
        /// The no-welcome check applies at any age; links younger than 120 seconds then skip the
        /// rest. Example: a Connecting link at age 40s with no welcome is removed, and a Connected
        /// link at age 400s with no traffic for 310s is removed by removeIfNoTraffic.
        /// </summary>
        void checkNodeActivity(OzP2PLink link)
        {
            if (removeIfNoWelcomeReceived(link)) return;
            if (link.IsYoungerThenSeconds(TIMEOUT_TooYoung)) return;
            if (removeIfDisconnected(link)) return;
            removeIfNoTraffic(link);
        }

        /// <summary>
        /// Applies only to links with no welcome that are at least 30 seconds old and not already
        /// Disconnected. It returns false in every case, so checkNodeActivity goes on to the next
        /// checks for the same link.
        /// </summary>
        private bool removeIfNoWelcomeReceived(OzP2PLink link)
        {
            if (link.welcomeReceived > 0) return false;
            if (link.IsYoungerThenSeconds(TIMEOUT_NoWelcome))
            {
                return false;
            }

            if (link.ConnectionState == OzConnectionState.Disconnected)
            {
                return false;
            }

            var reason = "[LinkManager timeout] Timeout. Handshake incomplete.";
            logTimeoutReason(link, reason);
            disconnectProperly(link, reason);
            return false;
        }

        /// <summary>
        /// Dynamic_Client links and links already marked Disconnected are skipped; others go when
        /// they have no connection or their bottom layer reports being disconnected.
        /// </summary>
        private bool removeIfDisconnected(OzP2PLink link)
        {
            if (link.ConnectionSetupType == OzConnectionSetupType.Dynamic_Client) return false;
            if (link.ConnectionState == OzConnectionState.Disconnected) return false;

            var conn = link.Connection;
            if (conn == null || conn.LayerBelowToTheBottom.IsDisconnected)
            {
                var reason = "[LinkManager timeout] Disconnected temporary connection.";
                logTimeoutReason(link, reason);
                Remove(reason, link);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Example: last traffic 301 seconds ago means DateTraffic plus 300s is in the past, so the
        /// link is removed.
        /// </summary>
        private void removeIfNoTraffic(OzP2PLink link)
        {
            if (link.ConnectionState == OzConnectionState.Disconnected) return;

            if (link.DateTraffic.AddSeconds(TIMEOUT_NoTraffic) > OzDateTime.Now)
                return;

            var reason = "[LinkManager timeout] Timeout. No traffic for 5 minutes.";

            logTimeoutReason(link, reason);
            disconnectProperly(link, reason);
        }

        private void logTimeoutReason(OzP2PLink link, string reason)
        {
            OzLogger.Log(M.LogSource, LogLevel.Warning, "[LinkManager timeout] " + reason + ": " + link.RemoteStationID + ". " + link.RemoteEndPoint);
        }

        void subscribeForNetworkChanged()
        {
            // Attached once from setupListener and removed in SafeDispose.
            OzFeatureMyComputer.Instance.OnNetworkConnectionLost += Instance_OnNetworkConnectionLost;
        }

        void unsubscribeFromNetworkChanged()
        {
            OzFeatureMyComputer.Instance.OnNetworkConnectionLost -= Instance_OnNetworkConnectionLost;
        }

        /// <summary>
        /// Every link, Dynamic_Client ones included, is removed when the network is reported lost.
        /// </summary>
        void Instance_OnNetworkConnectionLost(object sender, EventArgs e)
        {
            var message = "[Linkmanager] Network changed. Disconnecting links.";
            OzLogger.Log(M.LogSource, LogLevel.Debug, message);
            foreach (var node in this.Select().Query())
            {
                disconnectProperly(node, message);
            }
        }
        #endregion



        #region Connection/Disconnection
        void myConnectionConnected_AsClient(OzP conn)
        {
            OzLogger.Log(M.LogSource, LogLevel.Information, "[LinkManager] Connected client to " + conn.RemoteEndPoint + ". My endpoint is: " + conn.LocalEndPoint);



            try
            {
                // Owner is cast without a check; exceptions in this block are logged.
                OzP2PLink link = (OzP2PLink)conn.Owner;

                OzP2PLink linkInList;
                // Same staleness test as on the server side: the link must still be registered, be
                // the one found for its ID and own this connection.
                if (!FindLinkForRemoteStation(link.RemoteStationID, out linkInList) || linkInList != link || link.Connection != conn)
                {
                    OzLogger.Log(this.LogSource, LogLevel.Information, "[LinkManager] Disconnecting. Deleted connection. The owner link was removed." + link.RemoteStationID);
                    link.Connection = conn; // We need this, so we can clear the queue
                    cleanupLink(link);
                    return;
                } 

                link.ResetAge();

                // The client starts the handshake: the link becomes Connecting with a zero welcome
                // count, and the welcome goes out.
                link.ConnectionState = OzConnectionState.Connecting;
                link.welcomeReceived = 0;
                sendWelcome(link);
            }
            catch (Exception ex)
            {
                OzLogger.Log(this.LogSource, LogLevel.Error, "[LinkManager] Error handling client connection event." + conn.LayerBelowToTheBottom.RemoteEndPoint + ". " + ex.Message);
            }
        }

        void protocol_OnDisconnected(object sender, OzConnEventArgs e)
        {
            // Any disconnect of a connection that still has an owner link removes that link,
            // Dynamic_Client links included.
            OzP connection = (OzP)e.ConnHandler;
            string statusInformation = e.StatusInformation;

            OzP2PLink link;
            if (!findRegisteredP2pLink(connection, out link))
            {
                return;
            }

            string message = "[LinkManager] Protocol disconnected. " + statusInformation;

            OzLogger.Log(link.M.LogSource, LogLevel.Warning, message);
            disconnectProperly(link, message);

        }

        /// <summary>
        /// A connection without an owner link is logged and ignored.
        /// </summary>
        private bool findRegisteredP2pLink(OzP connection, out OzP2PLink link)
        {
            link = connection.Owner as OzP2PLink;

            if (link == null)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "[Linkmanager] Connection lost, but it was previously unregistered, so this event is ignored. " + connection.ID + ".");
                return false;
            }
            return true;
        }
        #endregion

        #region P2P Data Exchange Encryption

        void SendDataToConn(OzP conn, OzPDU_S2S pdu)
        {
            // Without a connection the PDU is dropped with a warning and no failure event.
            if (conn == null)
            {
                OzLogger.Log(M.LogSource, LogLevel.Warning, "[Data out error] send not possible. Cannot determine remote endpoint.");
                return;
            }
            string endpoint = conn.RemoteEndPoint;


            OzLogger.Log(M.LogSource, LogLevel.Information, "[Data out] to " + endpoint + ". " + pdu);

            // we are here, so we will not check if there is a new connection, because this thread would not send the other connection and maybe it shouldn't wait either
            string failreason;
            // A FAIL result is only logged here; no failure event is raised for it by this method.
            if (conn.SendData(pdu, out failreason) == OzProcResult.FAIL)
            {
                OzLogger.Log(M.LogSource, LogLevel.Warning, "[Data out error] send failed. " + endpoint + ". " + failreason);
            }
        }
        #endregion

        #region Start
        /// <summary>
        /// Static, so Start and Stop of every manager instance in the process serialize on this one
        /// object.
        /// </summary>
        static object _startsync = (new object());
        public void Start()
        {
            // Double-checked: the check outside the lock is the fast path, and the check inside
            // stops a second concurrent Start.
            if (!_stopped) return;

            lock (_startsync)
            {
                if (!_stopped) return;
                _stopped = false;
                // The threads are created before the cleanup job is scheduled, so removals made by
                // that job can queue their lost events on the connection thread.
                startThreads();
                startCleanup();
            }
        }

        /// <summary>
        /// Builds and starts four thread modules, all at normal priority: connection events,
        /// sending, receiving, and delivery to upper layers.
        /// </summary>
        private void startThreads()
        {
            _connectionEventReportThread = new OzThreadModule("P2PLinkManager_Connsetup");
            _connectionEventReportThread.Start(ThreadPriority.Normal);

            _sendthread = new OzThreadModule("P2PLinkManager_Send");
            _sendthread.Start(ThreadPriority.Normal);

            _receivethread = new OzThreadModule("P2PLinkManager_Receive");
            _receivethread.Start(ThreadPriority.Normal);

            _receivethreadToUpperLayer = new OzThreadModule("P2PLinkManager_ReceiveToUpper");
            _receivethreadToUpperLayer.Start(ThreadPriority.Normal);
        }
        #endregion

        #region Stop
        /// <summary>
        /// True from construction until Start; written under _startsync, but read without a lock as
        /// a quick check by the entry points.
        /// </summary>
        bool _stopped = true;


        /// <summary>
        /// Runs connection setup jobs as well as connection established and lost events; null while
        /// stopped.
        /// </summary>
        private OzThreadModule _connectionEventReportThread;

        private OzThreadModule _sendthread;

        private OzThreadModule _receivethread;

        private OzThreadModule _receivethreadToUpperLayer;

        /// <summary>
        /// Order: servers stop accepting, the cleanup job is unscheduled, the thread modules are
        /// disposed, and then each link's connection is disconnected and cleared. The links
        /// themselves stay in the manager.
        /// </summary>
        public void Stop()
        {
            if (_stopped) return;

            lock (_startsync)
            {
                if (_stopped) return;
                _stopped = true;
                stopListener();
                stopCleanup();
                stopThreads();
                closeLinks();
            }
        }

        private void stopThreads()
        {
            stopConnectionThread();
            stopSendThread();
            stopReceiveThread();
            stopReceiveThreadToUpper();
        }

        private void stopConnectionThread()
        {
            if (_connectionEventReportThread == null) return;
            _connectionEventReportThread.Dispose();
            _connectionEventReportThread = null;
        }

        private void stopSendThread()
        {
            if (_sendthread == null) return;
            _sendthread.Dispose();
            _sendthread = null;
        }

        private void stopReceiveThread()
        {
            if (_receivethread == null) return;
            _receivethread.Dispose();
            _receivethread = null;
        }

        private void stopReceiveThreadToUpper()
        {
            if (_receivethreadToUpperLayer == null) return;
            _receivethreadToUpperLayer.Dispose();
            _receivethreadToUpperLayer = null;
        }


        /// <summary>
        /// Errors on one link are swallowed so the remaining links are still disconnected.
        /// </summary>
        private void closeLinks()
        {
            foreach (var node in this.Select().Query())
            {
                try
                {
                    closeLink(node);
                }
                catch { }
            }
        }

        private void closeLink(OzP2PLink link)
        {
            // Links without a connection are skipped; otherwise the connection is disconnected and
            // the link's reference to it is cleared.
            if (link.Connection == null) return;
            link.Connection.Disconnect(); link.Connection = null;
        }
        #endregion

        #region Constructor

        /// <summary>
        /// The manager starts stopped, so Start must be called before anything is sent or received.
        /// Logging and the firewall are set up before setupListener because the virtual
        /// createListener runs inside this constructor, ahead of any derived constructor body.
        /// </summary>
        protected OzLinkManager()
        {
            _stopped = true;
            setupConnectionAttemptProtect();
            setupLogging();
            setupFirewall();
            setupListener();
            setDefaultItemManager();
        }
        /// <summary>
        /// Empty hook called last in the constructor for subclasses.
        /// </summary>
        protected virtual void setDefaultItemManager()
        {
        }

        protected override void SafeDispose()
        {
            // Detaches the network-loss handler before base disposal; threads and links are not
            // touched here.
            unsubscribeFromNetworkChanged();
            base.SafeDispose();
        }
        #endregion

    }
}
