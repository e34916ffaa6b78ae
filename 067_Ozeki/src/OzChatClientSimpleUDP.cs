/*
 * Keeps a UDP link to a chat server alive and tracks it in two phases. Any received datagram marks
 * the server link established, and a reply whose first byte is 2 marks the station accepted.
 * Connect builds the UDP client from the host:port address and hooks its events; once it connects,
 * the station ID is sent and a ten-second timer starts. Each tick reconnects a dropped client,
 * resends the station ID until the server accepts it and sends keepalives after that, and declares
 * the link lost after 120 seconds with nothing received. Machine-level network lost/established
 * events reset the flags, so the handshake restarts.
 */
using System;
using System.Text;
using System.Timers;

namespace Ozeki
{
    internal class OzChatClientSimpleUDP : IDisposable
    {
        #region Init

        /// <summary>
        /// Set true at construction and false on a network-lost event; while false, timer ticks do
        /// nothing.
        /// </summary>
        public bool NetworkLinkAvailable = false;
        bool subscribedToNetworkEvents = false;

        string _stationID;
        /// <summary>
        /// ID from the last accepted-station reply, so a repeated reply with the same ID does not
        /// raise OnServerAcceptedStation again; it is cleared on link loss so the next acceptance
        /// fires.
        /// </summary>
        string _lastServerID = null;
        public string UdpServerAddress = "server.example:9000";

        public OzChatClientSimpleUDP(string udpServerAddress, string stationID = null)
        {
            // A null or empty station ID falls back to the machine-wide station ID.
            if (string.IsNullOrEmpty(stationID)) stationID = OzFeatureMyComputer.StationID;
            _stationID = stationID;

            UdpServerAddress = udpServerAddress;
            Connected = false;

            // Assumes the network is up at start; the established handler returns early while this
            // is true.
            this.NetworkLinkAvailable = true;
            this.subscribeNetworkEvents();
        }


        private void subscribeNetworkEvents()
        {
            // The flag keeps the handlers from being attached twice, which would run each handler
            // twice per event.
            if (this.subscribedToNetworkEvents) return;
            this.subscribedToNetworkEvents = true;
            OzFeatureMyComputer.Instance.OnNetworkConnectionLost += new EventHandler(Instance_OnNetworkConnectionLost);
            OzFeatureMyComputer.Instance.OnNetworkConnectionEstablished += new EventHandler(Instance_OnNetworkConnectionEstablished);
        }
        private void unsubscribeNetworkEvents()
        {
            if (!this.subscribedToNetworkEvents) return;
            this.subscribedToNetworkEvents = false;
            // Removing a fresh delegate works because delegates compare equal by target and
            // method.
            OzFeatureMyComputer.Instance.OnNetworkConnectionLost -= new EventHandler(Instance_OnNetworkConnectionLost);
            OzFeatureMyComputer.Instance.OnNetworkConnectionEstablished -= new EventHandler(Instance_OnNetworkConnectionEstablished);
        }

        private void Instance_OnNetworkConnectionLost(object sender, EventArgs e)
        {
            // Returns if the link is already known lost, so repeated events log and notify once.
            if (!this.NetworkLinkAvailable) return;
            this.NetworkLinkAvailable = false;

            OzLogger.Log(OzChatClientSimple.LogSourceUdp, LogLevel.Information, "[" + UdpServerAddress + "] Network link lost");
            this.CallOnServerLinkLost();
        }
        private void Instance_OnNetworkConnectionEstablished(object sender, EventArgs e)
        {
            // Resets both phase flags so the next tick resends the station ID and the handshake
            // starts over; no event is raised here.
            if (this.NetworkLinkAvailable) return;
            OzLogger.Log(OzChatClientSimple.LogSourceUdp, LogLevel.Information, "[" + UdpServerAddress + "] Network link established");
            this.ServerLinkEstablished = false;
            this.ServerAcceptedStation = false;
            this.NetworkLinkAvailable = true;
        }


        /// <summary>
        /// Disconnect runs first and may raise OnServerLinkLost while network subscriptions still
        /// exist.
        /// </summary>
        public void Dispose()
        {
            this.Disconnect();
            this.NetworkLinkAvailable = false;
            this.unsubscribeNetworkEvents();
        }

        #endregion

        #region Events

        public event EventHandler OnServerLinkEstablished;

        private void ConnectPhase1_CallOnServerLinkEstablished()
        {
            // Only the first datagram after a reset raises the event; later ones return here.
            if (ServerLinkEstablished) return;

            ServerLinkEstablished = true;

            OzLogger.Log(OzChatClientSimple.LogSourceUdp, LogLevel.Information, "[" + UdpServerAddress + "] Event: Server link established");
            OnServerLinkEstablished.Raise(this, EventArgs.Empty);
        }

        public event EventHandler OnServerAcceptedStation;

        private void ConnectPhase2_CallOnOnServerAcceptedStation(OzPDU pdu)
        {
            string serverID = getServerID(pdu);

            // For example, two accepted replies both carrying "ab" raise the event once; a reply
            // with a different ID raises it again.
            if (_lastServerID == serverID) return;

            _lastServerID = serverID;

            ConnectPhase2_CallOnOnServerAcceptedStationNow();
        }

        /// <summary>
        /// Reads everything after the opcode byte as UTF-8, e.g. [2, 97, 98] gives "ab"; a bare
        /// one-byte reply gives "NoServerID", so repeated bare replies also count as the same
        /// server.
        /// </summary>
        private string getServerID(OzPDU pdu)
        {
            byte[] bytes = pdu.Bytes;

            if (bytes.Length < 2)
            {
                return "NoServerID";
            }

            byte[] idBytes = new byte[bytes.Length-1];
            Buffer.BlockCopy(bytes, 1, idBytes, 0, bytes.Length-1);

            return System.Text.Encoding.UTF8.GetString(idBytes);
        }

        private void ConnectPhase2_CallOnOnServerAcceptedStationNow()
        {
            ServerAcceptedStation = true;

            OzLogger.Log(OzChatClientSimple.LogSourceUdp, LogLevel.Information, "[" + UdpServerAddress + "] Event: Server accepted station");
            OnServerAcceptedStation.Raise(this, EventArgs.Empty);
        }

        public event EventHandler OnServerLinkLost;

        private void CallOnServerLinkLost()
        {
            // Acceptance state is cleared even when the link was never established, so a later
            // reply is treated as a fresh acceptance.
            _lastServerID = null;
            this.ServerAcceptedStation = false;

            // OnServerLinkLost fires only for a link that was established, so repeated losses
            // raise it once.
            if (!ServerLinkEstablished) return;

            ServerLinkEstablished = false;

            OzLogger.Log(OzChatClientSimple.LogSourceUdp, LogLevel.Information, "[" + UdpServerAddress + "] Event: Server link lost");
            OnServerLinkLost.Raise(this, EventArgs.Empty);
        }


        public event EventHandler OnServerNotificationRecieved;

        private void CallOnServerNotificationRecieved()
        {
            OzLogger.Log(OzChatClientSimple.LogSourceUdp, LogLevel.Debug, "[" + UdpServerAddress + "] Event: Server requested synchronization");
            OnServerNotificationRecieved.Raise(this, EventArgs.Empty);
        }

        #endregion

        #region Client

        private OzP_UDPClient _udpClient;
        private System.Timers.Timer _pingtimer;
        /// <summary>
        /// Updated on every send and receive; keepalives use this to skip a tick after recent
        /// traffic.
        /// </summary>
        private DateTime _lastTraffic;
        /// <summary>
        /// Updated only on receive; the 120-second link timeout uses this.
        /// </summary>
        private DateTime _lastReceived;

        private const int keepaliveIntervalInSec = 10;
        /// <summary>
        /// 10 × 12 = 120 seconds without any received data before the link is declared lost.
        /// </summary>
        private const int disconnectIntervalInSec = keepaliveIntervalInSec * 12;

        /// <summary>
        /// Tracks whether Connect or Disconnect was called last, not the socket state; both methods
        /// return early on a repeat call.
        /// </summary>
        public bool Connected;
        public bool ServerLinkEstablished;
        public bool ServerAcceptedStation;

        public void Connect()
        {
            if (Connected) return;
            Connected = true;
            this.ServerLinkEstablished = false;
            this.ServerAcceptedStation = false;

            string hostAddress;
            int port;

            // Splits UdpServerAddress into host and port, e.g. "server.example:9000" into
            // "server.example" and 9000.
            CyneTraStrings.GetHostPort(UdpServerAddress, out hostAddress, out port);
            OzConf_P_UDPClient conf = new OzConf_P_UDPClient("udp", hostAddress, port, false);

            // Each Connect after a Disconnect builds a new client; the old one is only detached
            // and disconnected.
            _udpClient = new OzP_UDPClient(conf);

            _udpClient.DesiredConnectionState = OzDesiredConnectionState.Connected;

            _udpClient.OnConnected += new EventHandler<OzConnEventArgs>(_udpClient_OnConnected);
            _udpClient.OnDisconnected += new EventHandler<OzConnEventArgs>(_udpClient_OnDisconnected);
            _udpClient.OnDataReceived += new EventHandler<OzPDUTransferEventArgs>(_udpClient_OnDataReceived);

            // Completion is reported through OnConnected, which starts the handshake and the
            // timer.
            _udpClient.Connect();
        }


        public void Disconnect()
        {
            if (!Connected) return;
            Connected = false;
            // Stopping the timer first keeps a tick from calling Connect again on the client being
            // torn down.
            this.stopPing();

            _udpClient.DesiredConnectionState = OzDesiredConnectionState.Disconnected;

            _udpClient.OnDataReceived -= new EventHandler<OzPDUTransferEventArgs>(_udpClient_OnDataReceived);
            _udpClient.OnConnected -= new EventHandler<OzConnEventArgs>(_udpClient_OnConnected);
            _udpClient.OnDisconnected -= new EventHandler<OzConnEventArgs>(_udpClient_OnDisconnected);

            _udpClient.Disconnect();
            // Raises OnServerLinkLost only if the server link had been established.
            this.CallOnServerLinkLost();
        }

        void _udpClient_OnConnected(object sender, OzConnEventArgs e)
        {
            // Sends the station ID at once instead of waiting up to ten seconds for the first
            // tick.
            sendStationID();
            this.startPing();
        }

        void _udpClient_OnDisconnected(object sender, OzConnEventArgs e)
        {
            // Only reports the loss; the timer keeps running and the next tick reconnects the
            // client.
            this.CallOnServerLinkLost();
        }

        private void startPing()
        {
            // Replacing an existing timer ensures only one timer drives pings.
            if (_pingtimer != null)
            {
                stopPing();
            }

            // 10,000 ms interval; a System.Timers.Timer repeats by default, so ping runs every ten
            // seconds.
            _pingtimer = new System.Timers.Timer(keepaliveIntervalInSec*1000);
            _pingtimer.Elapsed += new ElapsedEventHandler(_pingtimer_Elapsed);
            _pingtimer.Start();
        }

        private void stopPing()
        {
            if (_pingtimer == null) return;

            _pingtimer.Elapsed -= new ElapsedEventHandler(_pingtimer_Elapsed);
            _pingtimer.Stop();
            _pingtimer = null;
        }

        private void _pingtimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ping();
        }

        /// <summary>
        /// Each tick, in order: reconnect if needed, then either re-identify or keep alive, then
        /// check the receive timeout.
        /// </summary>
        private void ping()
        {
            if (!NetworkLinkAvailable) return;
            reconnectUdpClientIfNeccessary();

            // Until the server accepts, every tick resends the station ID, which also retries
            // after a lost link.
            if (!ServerAcceptedStation)
            {
                sendStationID();
            }
            else
            {
                sendKeepalive();
            }

            disconnectServerLinkIfNoResponse();
        }

        private void reconnectUdpClientIfNeccessary()
        {
            // Reconnects only from the fully Disconnected state, so a connect still in progress is
            // not restarted.
            if (_udpClient.ConnectionState != OzConnectionState.Disconnected) return;

            _udpClient.Connect();
        }

        private void disconnectServerLinkIfNoResponse()
        {
            if (!this.ServerLinkEstablished) return;

            // With the last receive at 0 s, a tick at 119 s keeps the link and one at 120 s or
            // later declares it lost; after that ServerLinkEstablished is false, so later ticks
            // return early until data arrives.
            if ((DateTime.Now - _lastReceived).TotalSeconds < disconnectIntervalInSec) return;

            CallOnServerLinkLost();
        }

        private void _udpClient_OnDataReceived(object sender, OzPDUTransferEventArgs e)
        {

            // Any datagram, whatever its opcode, refreshes both timestamps and establishes the
            // link before the opcode is checked.
            _lastTraffic = DateTime.Now;
            _lastReceived = _lastTraffic;

            ConnectPhase1_CallOnServerLinkEstablished();

            OzPDU pdu = e.PDU as OzPDU;
            // The first byte is the opcode; opcodes not listed here are ignored.
            switch (pdu.Bytes[0])
            {
                case 2:
                    OzLogger.Log(OzChatClientSimple.LogSourceUdp, LogLevel.Debug, "[" + UdpServerAddress + "] -> StationID_Resp");

                    ConnectPhase2_CallOnOnServerAcceptedStation(pdu);

                    break;


                case 4:
                    OzLogger.Log(OzChatClientSimple.LogSourceUdp, LogLevel.Debug, "[" + UdpServerAddress + "] -> Keepalive_Resp");
                    break;


                case 6:
                    OzLogger.Log(OzChatClientSimple.LogSourceUdp, LogLevel.Debug, "[" + UdpServerAddress + "] -> StationID_Req");
                    // The server asked the station to identify again; acceptance state is left as
                    // it is.
                    this.sendStationID();
                    break;

                case 8:
                    OzLogger.Log(OzChatClientSimple.LogSourceUdp, LogLevel.Debug, "[" + UdpServerAddress + "] -> Notif");
                    // Acknowledges with opcode 9 before raising the event.
                    sendNotifResp();
                    CallOnServerNotificationRecieved();
                    break;
            }
        }

        private void sendKeepalive()
        {
            DateTime now = DateTime.Now;

            // Skips if anything was sent or received in the last ten seconds, e.g. traffic at 5 s
            // and a tick at 10 s sends nothing, and the tick at 20 s sends.
            if ((now - _lastTraffic).TotalSeconds < keepaliveIntervalInSec) return;

            OzLogger.Log(OzChatClientSimple.LogSourceUdp, LogLevel.Debug, "[" + UdpServerAddress + "] <- Keepalive");

            byte[] bytes = new byte[] { 3 };

            OzPDU pdu = new OzPDU(bytes);
            _udpClient.SendData(pdu);
            _udpClient.SendData(pdu);

            // Counts as traffic, so the next tick skips unless ten seconds have passed.
            _lastTraffic = now;
        }

        private void sendStationID()
        {
            byte[] firstByte = new byte[] { 1 };
            byte[] idBytes = Encoding.UTF8.GetBytes(_stationID);

            // Layout is opcode 1 then the UTF-8 station ID, e.g. "AB" becomes [1, 65, 66].
            byte[] data = CyneTraStrings.ConcatByteArrays(firstByte, idBytes);

            OzLogger.Log(OzChatClientSimple.LogSourceUdp, LogLevel.Debug, "[" + UdpServerAddress + "] <- StationID (" + _stationID + ")");

            OzPDU pdu = new OzPDU(data);
            _udpClient.SendData(pdu);

            // Counts as traffic, so a following keepalive is skipped for ten seconds.
            _lastTraffic = DateTime.Now;
        }

        private void sendNotifResp()
        {
            byte[] bytes = new byte[] { 9 };

            OzLogger.Log(OzChatClientSimple.LogSourceUdp, LogLevel.Debug, "[" + UdpServerAddress + "] <- Notif_Resp");

            OzPDU pdu = new OzPDU(bytes);
            _udpClient.SendData(pdu);

            _lastTraffic = DateTime.Now;
        }

        #endregion
    }
}
