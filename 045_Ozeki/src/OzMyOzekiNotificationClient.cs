/*
 * Keeps a UDP link to a notification server and turns its notification packets into task lists.
 * Start creates the UDP connector and subscribes to its events and to network-state events. Once
 * connected, a timer sends a DEVICE_ID packet each interval until the server answers with a server
 * ID, and a KEEPALIVE packet after that. Incoming packets are routed by their first byte, and
 * notification payloads are split on semicolons and raised through OnTaskReceived. The timer, the
 * connector events and the network events all share the link flags, and resetFlags clears the
 * server-side flags together with the stored server ID.
 */
namespace Ozeki
{
    internal class OzMyOzekiNotificationClient
    {
        #region Constants
        /// <summary>
        /// Command IDs carried in the first byte of each packet; DEVICE_ID, KEEPALIVE and
        /// NOTIFICATION_RESP are sent, and the others are matched in dispatch.
        /// </summary>
        private const int PACKET_ID_DEVICE_ID = 0x01;
        private const int PACKET_ID_DEVICE_ID_RESP = 0x02;
        private const int PACKET_ID_KEEPALIVE = 0x03;
        private const int PACKET_ID_KEEPALIVE_RESP = 0x04;
        private const int PACKET_ID_DEVICE_ID_REQ = 0x06;  // MyOzeki sent this to request a new DEVICE_ID.
        private const int PACKET_ID_NOTIFICATION = 0x08;
        private const int PACKET_ID_NOTIFICATION_RESP = 0x09;
        #endregion

        #region Private members
        private OzP_UDPClient _udpClient = null;
        /// <summary>
        /// Last server ID taken from a DEVICE_ID_RESP; compared against each new response and
        /// cleared by resetFlags.
        /// </summary>
        private string _serverId = "";

        /// <summary>
        /// Mirrors the machine's network state; ping sends nothing while it is false.
        /// </summary>
        private bool _isNetworkLinkAvailable = false;

        /// <summary>
        /// Set on UDP connect or on any received packet; when the timer finds it false it stops
        /// itself and reconnects.
        /// </summary>
        private bool _isServerLinkEstablished = false;

        /// <summary>
        /// Decides in ping whether DEVICE_ID (false) or KEEPALIVE (true) is sent.
        /// </summary>
        private bool _isServerAcceptedStation = false;

        private readonly System.Timers.Timer _pingTimer;
        /// <summary>
        /// Refreshed on connect and on every received packet; the timer compares it with
        /// _disconnectInterval seconds to detect a silent server.
        /// </summary>
        private DateTime _lastTrafficIn = DateTime.MinValue;
        private DateTime _lastTrafficOut = OzDateTime.Now;

        private readonly OzLogSource _logSource;

        private readonly string _serverAddress;
        private readonly string _stationId;
        /// <summary>
        /// Both intervals are in seconds: the ping interval after clamping, and ten times that for
        /// the silence timeout.
        /// </summary>
        private readonly int _pingInterval;
        private readonly int _disconnectInterval;
        #endregion

        #region Public members
        /// <summary>
        /// Raised with the non-empty semicolon-separated entries of each NOTIFICATION payload.
        /// </summary>
        public event EventHandler<OzEventArgs<string[]>> OnTaskReceived;

        /// <summary>
        /// File log consumer registered for this client's log source in the constructor, writing to
        /// udp.txt under a P2PMyOzeki folder.
        /// </summary>
        public OzLogConsumer LogConsumer;
        #endregion

        #region Constructors
        public OzMyOzekiNotificationClient(string host, int port, string stationId, int pingInterval)
        {
            _logSource = OzLogSource.Create("UDPClient");

            // Host and port are joined as host:port here and split back in Start through
            // GetHostPort.
            _serverAddress = host + ":" + port;
            _stationId = stationId;

            // The interval is taken in seconds and raised to at least 10. For example, 5 becomes
            // 10, giving a 10,000 ms timer and a 100 s timeout, while 30 gives 30,000 ms and 300
            // s.
            int pingIntervalSecs = pingInterval;
            if (pingIntervalSecs < 10)
            {
                pingIntervalSecs = 10;
            }
            _disconnectInterval = pingIntervalSecs * 10;

            _pingTimer = new System.Timers.Timer(pingIntervalSecs * 1000);

            OzLogConsumerFileConfig logConsumerFileConfig = new OzLogConsumerFileConfig(System.IO.Path.Combine("P2PMyOzeki", "udp.txt"));
            LogConsumer = new OzLogConsumerFile(logConsumerFileConfig);
            OzSystemLogger.RegisterLogConsumer(_logSource, LogConsumer);
        }
        #endregion

        #region PDU data handling
        /// <summary>
        /// Routes a received packet by its first byte. An empty packet is dropped before buffer[0]
        /// is read, and unknown commands are only logged.
        /// </summary>
        private void dispatch(OzPDU pdu)
        {
            byte[] buffer = pdu.Bytes;
            if (buffer.Length == 0)
            {
                return;
            }
            byte command = buffer[0];
            switch (command)
            {
                case PACKET_ID_DEVICE_ID_RESP:
                    OzLogger.Log(_logSource, LogLevel.Debug, "[" + _serverAddress + "] -> DEVICE_ID_RESP");
                    handleDeviceIdResp(buffer);
                    break;
                case PACKET_ID_DEVICE_ID_REQ:
                    OzLogger.Log(_logSource, LogLevel.Debug, "[" + _serverAddress + "] -> DEVICE_ID_REQ");
                    sendPacketDeviceId();
                    break;
                case PACKET_ID_NOTIFICATION:
                    OzLogger.Log(_logSource, LogLevel.Debug, "[" + _serverAddress + "] -> NOTIFICATION");
                    // The acknowledgement is sent before the payload is handled, so it goes out
                    // even if handling the payload fails.
                    sendPacketNotificationResp();
                    handleDeviceNotification(buffer);
                    break;
                case PACKET_ID_KEEPALIVE_RESP:
                    OzLogger.Log(_logSource, LogLevel.Debug, "[" + _serverAddress + "] -> KEEPALIVE_RESP");
                    break;
                default:
                    OzLogger.Log(_logSource, LogLevel.Error, "[" + _serverAddress + "] -> Unknown data received. Command: " + CyneTraStrings.ToHexString(command));
                    break;
            }
        }

        /// <summary>
        /// Accepts the station only when the server ID differs from the stored one. A repeat with
        /// the same ID returns early and leaves the flags untouched. A reply without a payload
        /// yields NoServerID, which still counts as acceptance the first time because the stored ID
        /// starts out empty.
        /// </summary>
        private void handleDeviceIdResp(byte[] buffer)
        {
            string serverId = getServerId(buffer);
            if (_serverId == serverId)
            {
                return;
            }

            _serverId = serverId;
            _isServerAcceptedStation = true;
            OzLogger.Log(_logSource, LogLevel.Info, "[" + _serverAddress + "] Server accepted station. Server ID: " + serverId);
        }

        /// <summary>
        /// The bytes after the command byte are read as ASCII and split on ';' with empty parts
        /// dropped, so a payload "a;;b;" raises ["a", "b"]. A payload of only semicolons still
        /// raises an empty array, while a one-byte packet only logs.
        /// </summary>
        private void handleDeviceNotification(byte[] buffer)
        {
            if (buffer.Length < 2)
            {
                OzLogger.Log(_logSource, LogLevel.Info, "[" + _serverAddress + "] Notification received but its content is empty.");
                return;
            }

            byte[] taskSetBuffer = new byte[buffer.Length - 1];
            Buffer.BlockCopy(buffer, 1, taskSetBuffer, 0, taskSetBuffer.Length);

            string tasksString = System.Text.Encoding.ASCII.GetString(taskSetBuffer);
            string[] tasks = tasksString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            this.OnTaskReceived.Raise(this, new OzEventArgs<string[]>(tasks));
        }

        /// <summary>
        /// Sends the command byte followed by the station ID in ASCII; station "ab" gives the bytes
        /// 01 61 62.
        /// </summary>
        private void sendPacketDeviceId()
        {
            OzLogger.Log(_logSource, LogLevel.Debug, "[" + _serverAddress + "] <- DEVICE_ID, " + _stationId);

            byte[] commandBytes = new byte[1] {PACKET_ID_DEVICE_ID};
            byte[] dataBytes = System.Text.Encoding.ASCII.GetBytes(_stationId);
            OzPDU pdu = new OzPDU(CyneTraStrings.ConcatByteArrays(commandBytes, dataBytes));
            _udpClient.SendData(pdu);
        }

        private void sendPacketKeepalive()
        {
            OzLogger.Log(_logSource, LogLevel.Debug, "[" + _serverAddress + "] <- KEEPALIVE");

            OzPDU pdu = new OzPDU(new byte[] {PACKET_ID_KEEPALIVE});
            _udpClient.SendData(pdu);
        }

        private void sendPacketNotificationResp()
        {
            OzLogger.Log(_logSource, LogLevel.Debug, "[" + _serverAddress + "] <- NOTIFICATION_RESP");

            OzPDU pdu = new OzPDU(new byte[] {PACKET_ID_NOTIFICATION_RESP });
            _udpClient.SendData(pdu);
        }

        private string getServerId(byte[] buffer)
        {
            // A packet shorter than two bytes carries no ID, so a fixed placeholder is returned
            // instead.
            if (buffer.Length < 2)
            {
                return "NoServerID";
            }

            byte[] serverIdBuffer = new byte[buffer.Length - 1];
            Buffer.BlockCopy(buffer, 1, serverIdBuffer, 0, serverIdBuffer.Length);
            return System.Text.Encoding.ASCII.GetString(serverIdBuffer);
        }
        #endregion

        #region Events
        /// <summary>
        /// Removing the handlers first means repeated Start calls never attach them twice.
        /// </summary>
        private void wireUpEventsNetworkConnection()
        {
            wireDownEventsNetworkConnection();

            OzFeatureMyComputer.Instance.OnNetworkConnectionLost += FeatureMyComputer_OnNetworkConnectionLost;
            OzFeatureMyComputer.Instance.OnNetworkConnectionEstablished += FeatureMyComputer_OnNetworkConnectionEstablished;
        }

        private void wireDownEventsNetworkConnection()
        {
            OzFeatureMyComputer.Instance.OnNetworkConnectionLost -= FeatureMyComputer_OnNetworkConnectionLost;
            OzFeatureMyComputer.Instance.OnNetworkConnectionEstablished -= FeatureMyComputer_OnNetworkConnectionEstablished;
        }

        // Event handlers
        private void FeatureMyComputer_OnNetworkConnectionEstablished(object sender, EventArgs e)
        {
            // Ignores repeated "established" events. On a real transition the server state is
            // cleared, so the handshake starts again with DEVICE_ID.
            if (_isNetworkLinkAvailable)
            {
                return;
            }

            resetFlags();

            _isNetworkLinkAvailable = true;

            OzLogger.Log(_logSource, LogLevel.Error, "[" + _serverAddress + "] Network link established.");
        }

        private void FeatureMyComputer_OnNetworkConnectionLost(object sender, EventArgs e)
        {
            // Acts only on a change from available to lost; the cleared flags make the station
            // register again with DEVICE_ID once the network returns.
            if (!_isNetworkLinkAvailable)
            {
                return;
            }

            _isNetworkLinkAvailable = false;

            resetFlags();

            OzLogger.Log(_logSource, LogLevel.Error, "[" + _serverAddress + "] Network link lost.");
        }
        #endregion

        #region Other
        /// <summary>
        /// Clearing _serverId as well lets the next DEVICE_ID_RESP be accepted even if it repeats
        /// the earlier ID.
        /// </summary>
        private void resetFlags()
        {
            _isServerLinkEstablished = false;
            _isServerAcceptedStation = false;
            _serverId = "";
        }

        /// <summary>
        /// stopPing undoes both steps. Calling stopPing before any startPing does nothing beyond
        /// logging, because removing a handler that was never added has no effect.
        /// </summary>
        private void startPing()
        {
            _pingTimer.Elapsed += pingTimer_Elapsed;
            _pingTimer.Start();

            OzLogger.Log(_logSource, LogLevel.Info, "[" + _serverAddress + "] Ping started.");
        }

        private void stopPing()
        {
            _pingTimer.Stop();
            _pingTimer.Elapsed -= pingTimer_Elapsed;

            OzLogger.Log(_logSource, LogLevel.Info, "[" + _serverAddress + "] Ping stopped.");
        }

        /// <summary>
        /// With a 10 s interval, 100 s without inbound traffic resets the state and sends a
        /// DEVICE_ID. That reset also clears the link flag, so the next block stops the timer and
        /// asks the connector to connect again. The timer is restarted only from
        /// udpClient_OnConnected. A final ping is sent on every tick.
        /// </summary>
        private void pingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (_lastTrafficIn.AddSeconds(_disconnectInterval) < OzDateTime.Now)
            {
                OzLogger.Log(_logSource, LogLevel.Error, "[" + _serverAddress + "] Client will be stopped due to no response from server.");

                resetFlags();

                ping();
            }

            if (!_isServerLinkEstablished)
            {
                resetFlags();
                stopPing();
                _udpClient.Connect();
            }

            ping();
        }

        /// <summary>
        /// While the network is down nothing is sent. Otherwise KEEPALIVE is sent once the server
        /// has accepted the station, and DEVICE_ID before that.
        /// </summary>
        private void ping()
        {
            if (!_isNetworkLinkAvailable)
            {
                OzLogger.Log(_logSource, LogLevel.Error, "[" + _serverAddress + "] Ping is not possible due to connection inviable.");
                return;
            }

            if (_isServerAcceptedStation)
            {
                sendPacketKeepalive();
            }
            else
            {
                sendPacketDeviceId();
            }
        }
        #endregion

        #region System events
        /// <summary>
        /// Calls Stop first, so a second Start replaces the old connector instead of adding
        /// another. Network availability is sampled once here and then tracked through the network
        /// events.
        /// </summary>
        public void Start()
        {
            Stop();

            wireUpEventsNetworkConnection();
            _isNetworkLinkAvailable = OzFeatureMyComputer.Instance.IsNetworkConnectionAvailable();

            CyneTraStrings.GetHostPort(_serverAddress, out string host, out int port);
            // The connector is built from the stored host:port string, and its handlers are
            // attached before Connect. _udpClient is set before Connect because
            // udpClient_OnConnected pings through it straight away.
            OzP_UDPClient connector = new OzP_UDPClient(new OzConf_P_UDPClient("udp", host, port, false));
            connector.DesiredConnectionState = OzDesiredConnectionState.Connected;
            connector.OnConnected += udpClient_OnConnected;
            connector.OnDisconnected += udpClient_OnDisconnected;
            connector.OnDataReceived += udpClient_OnDataReceived;

            _udpClient = connector;
            connector.Connect();

            OzLogger.Log(_logSource, LogLevel.Info, "[" + _serverAddress + "] Started. Device ID: " + _stationId);
        }

        /// <summary>
        /// Network events and the timer are detached even when no connector exists, so Stop can run
        /// before any Start. The field is cleared and the connector's handlers removed before
        /// disconnecting, so its later events no longer reach this client.
        /// </summary>
        public void Stop()
        {
            wireDownEventsNetworkConnection();
            stopPing();

            OzP_UDPClient connector = _udpClient;
            if (connector == null)
            {
                return;
            }

            _udpClient = null;
            connector.DesiredConnectionState = OzDesiredConnectionState.Disconnected;
            connector.OnConnected -= udpClient_OnConnected;
            connector.OnDisconnected -= udpClient_OnDisconnected;
            connector.OnDataReceived -= udpClient_OnDataReceived;
            connector.Disconnect();

            OzLogger.Log(_logSource, LogLevel.Info, "[" + _serverAddress + "] Stopped. Device ID: " + _stationId);
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// A connect clears the old handshake state, marks the link up and counts as inbound
        /// traffic, so the silence timeout starts fresh. The first ping goes out at once rather
        /// than after one interval.
        /// </summary>
        private void udpClient_OnConnected(object sender, OzConnEventArgs e)
        {
            resetFlags();
            _isServerLinkEstablished = true;
            _lastTrafficIn = OzDateTime.Now;
            ping();
            startPing();
        }

        /// <summary>
        /// Only the flags are cleared and the timer keeps running; its next tick sees the link
        /// marked down and reconnects.
        /// </summary>
        private void udpClient_OnDisconnected(object sender, OzConnEventArgs e)
        {
            resetFlags();
        }

        /// <summary>
        /// Any packet refreshes the silence timeout. If the link was marked down it is marked up
        /// again before dispatch, so the next tick does not reconnect.
        /// </summary>
        private void udpClient_OnDataReceived(object sender, OzPDUTransferEventArgs e)
        {
            _lastTrafficIn = OzDateTime.Now;

            if (!_isServerLinkEstablished)
            {
                _isServerLinkEstablished = true;
                OzLogger.Log(_logSource, LogLevel.Error, "[" + _serverAddress + "] Event: Server link established.");
            }

            dispatch((OzPDU)e.PDU);
        }
        #endregion
    }
}
