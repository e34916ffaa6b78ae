/*
 * Runs one TCP connection as an OzP protocol layer, either by dialing out asynchronously from its
 * configuration or by adopting an already accepted inbound TcpClient. Once connected, a
 * BeginReceive loop copies each chunk it reads and hands it upward. Sends go one PDU at a time,
 * gated by the sendAllowed event: it is reset before each BeginSend and set again in SendCallback,
 * on connect and on close. Every failure path goes through handleDisconnect, which latches a
 * lost-connection flag and passes the disconnect to executeOnThread. _connectsync guards every
 * replacement or clearing of Client.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Ozeki.Libs.VoIP_Network;

namespace Ozeki
{
    [OzA_NiceTypeName("TCP Connection")]
    [System.Runtime.Serialization.DataContract(Name = "OzP_TCPClient", Namespace = "Ozeki")]
    public class OzP_TCPClient : OzP
    {
        public override string ProtocolName
        {
            get { return "TCP"; }
        }

        /// <summary>
        /// Held while Client is created, finished in ConnectCallback or swapped to null, so these
        /// steps never interleave.
        /// </summary>
        private object _connectsync;
        /// <summary>
        /// Serializes Send, so only one caller at a time waits on sendAllowed and starts a
        /// BeginSend.
        /// </summary>
        private object _sendsync;
        /// <summary>
        /// Set once the socket is usable; cleared on any disconnect or send error. Send refuses
        /// PDUs while it is false.
        /// </summary>
        private bool _openForSending;
        /// <summary>
        /// Set by StartReceive; setupExistingClient checks it so a repeated connect on an adopted
        /// socket does not start a second receive loop.
        /// </summary>
        private bool _receiving;
        /// <summary>
        /// 1 while a BeginSend is outstanding, 0 otherwise; it is always written with
        /// Interlocked.Exchange and read with Interlocked.Read.
        /// </summary>
        private long _sendingFlagForUpperLayers;
        /// <summary>
        /// Starts unset, so Send blocks until a connect completes. Send resets it before each
        /// BeginSend, and SendCallback, clientReady and closing set it again, so at most one send
        /// is in flight.
        /// </summary>
        public ManualResetEvent sendAllowed;

        /// <summary>
        /// When true, UseThread reports false instead of true.
        /// </summary>
        public bool DisableThread;

        public TcpClient Client { get; private set; }

        public override bool UseThread
        {
            get
            {
                if (DisableThread) return false;
                return true;
            }
        }

        /// <summary>
        /// Recorded after an outbound connect so GetLocalEP can still report it after Client has
        /// been cleared.
        /// </summary>
        private string _localEndpoint = null;
        /// <summary>
        /// Remote endpoint text; init uses it as the log source name, and GetRemoteEP caches it
        /// here.
        /// </summary>
        public string EndpointAsString = null;

        public OzP_TCPClient()
            : base("P:TcpClient")
        {

        }

        /// <summary>
        /// A port handler is registered with this manager after a successful outbound connect and
        /// released when the socket is closed.
        /// </summary>
        private IOzPortResourceManager _portManager = null;
        private OzPortHandler _portHandler = null;

        /// <summary>
        /// EndpointAsString has to be set before init, because init builds the log source from it.
        /// </summary>
        public OzP_TCPClient(OzConf_P conf) : base(conf, "P:TcpClient (" + conf.Name + ")")
        {
            ConnDirection = OzConnDirection.Outbound;
            EndpointAsString = conf.RemoteEndPointName;
            init(conf);

        }

        /// <summary>
        /// Adopts an accepted socket; its live RemoteEndPoint becomes the endpoint text and the log
        /// source name.
        /// </summary>
        public OzP_TCPClient(OzClientManager clientManager, OzConf_P conf, TcpClient clientInstance) : base(conf, "P:TcpClient (" + conf.Name + ")")
        {
            ConnDirection = OzConnDirection.Inbound;
            ClientManager = clientManager;
            Client = clientInstance;
            EndpointAsString = clientInstance.Client.RemoteEndPoint.ToString();
            init(conf);
        }

        /// <summary>
        /// The manager comes from OzTCPClient_ManagerFactory and this client is added to it; by
        /// default that is OzTCPClientManager_Mini, whose Add keeps nothing. sendAllowed is created
        /// unset here.
        /// </summary>
        private void init(OzConf_P conf) 
        {
            _manager = OzTCPClient_ManagerFactory.CreateTCPClientManager();


            _portManager = OzPortResourceManagerFactory.CreatePortManager();

            M.LogSource = OzLogSource.Create(EndpointAsString);
            LogFormatter = new OzLogFormatter_HexBytesAndPlainText();
            _sendingFlagForUpperLayers = 0;
            _connectsync = new object();
            _sendsync = new object();
            this.sendAllowed = new ManualResetEvent(false);

            
            if (_manager != null)
            {
                _manager.Add(this);
            }
            
        }

        [OzA_List("Direction", Label = "Direction", Order = 9)]
        public OzConnDirection ConnDirection
        {
            get;
            set;
        }

        [OzA_List("Hint", Label = "Hint", Order = 200)]
        public string Hint
        {
            get
            {
                return Config.NiceName;
            }
        }

        /// <summary>
        /// With no socket and nothing recorded, the base value is returned. With no socket, or with
        /// a socket that has no LocalEndPoint, the recorded _localEndpoint is returned. Otherwise
        /// the live LocalEndPoint text is returned.
        /// </summary>
        [OzA_List("LocalEndPoint", Label = "Local endpoint", Order = 10)]
        protected override string GetLocalEP()
        {
            if (Client == null || Client.Client == null)
            {
                if (_localEndpoint == null) return base.GetLocalEP();
            }

            if (Client == null || Client.Client == null) return _localEndpoint;
            if (Client.Client.LocalEndPoint == null) return _localEndpoint;

            return Client.Client.LocalEndPoint.ToString();
        }

        /// <summary>
        /// A non-empty cached string always wins. Without a socket, the configured host:port is
        /// used; otherwise the socket's RemoteEndPoint is cached and returned. Any exception while
        /// reading it also falls back to the configured name.
        /// </summary>
        [OzA_List("RemoteEndPoint", Label = "Remote endpoint", Order = 11)]
        protected override string GetRemoteEP()
        {

            try
            {
                if (!string.IsNullOrEmpty(EndpointAsString)) return EndpointAsString;

                if (Client == null || Client.Client == null)
                {
                    return Config.RemoteEndPointName;
                }

                EndpointAsString = Client.Client.RemoteEndPoint.ToString();
                return EndpointAsString;
            }
            catch 
            {
                return Config.RemoteEndPointName;
            }
        }

        public override string ToString()
        {
            return "tcp client://" + GetRemoteEP() + " " + directionString();
        }

        private string directionString()
        {
            return ConnDirection == OzConnDirection.Outbound ? "Outgoing" : "Incoming";
        }


        /// <summary>
        /// Accepts any OzConf_P_Client, not only OzConf_P_TCPClient; configureClient applies
        /// NoDelay only when the config is the TCP subclass.
        /// </summary>
        public override bool IsSupportedConfig(OzConf_P conf)
        {
            return conf is OzConf_P_Client;
        }


        public virtual OzConf_P_Client Config
        {
            get
            {
                return (OzConf_P_Client)base.Config;
            }
        }

        /// <summary>
        /// Returns a plain OzConf_P_Client, which carries no NoDelay setting; the overloads below
        /// build OzConf_P_TCPClient with protocol name "TCP".
        /// </summary>
        public static OzConf_P_Client CreateConfig(string remotehost, int remoteport)
        {
            return new OzConf_P_Client("TCP Client", remotehost, remoteport);
        }

        public static OzConf_P_Client CreateConfig(string remotehost, int remoteport, bool noDelay)
        {
            return new OzConf_P_TCPClient("TCP", remotehost, remoteport, noDelay);
        }

        public static OzConf_P_Client CreateConfig(string niceName, string remotehost, int remoteport, bool noDelay = false)
        {
            return new OzConf_P_TCPClient(niceName, "TCP", remotehost, remoteport, noDelay);
        }

        /// <summary>
        /// A null Client means an outbound connect is needed, which finishes in ConnectCallback, so
        /// Unknown is returned (createNewClient sets the state itself); an existing Client is an adopted inbound socket and is Connected at
        /// once.
        /// </summary>
        protected override OzConnectionState PerformConnect()
        {
            // Any exception during setup is logged only if LogConnectionErrors is on, and it
            // reports Disconnected instead of propagating.
            lock (_connectsync)
            {
                try
                {
                    if (Client == null)
                    {
                        createNewClient();
                        return OzConnectionState.Unknown;
                    }
                    
                    return setupExistingClient();
                }
                catch (Exception ex)
                {
                    if (LogConnectionErrors)
                    {
                        OzLogger.Log(M.LogSource, LogLevel.Error, "[TCP client] Could not setup TCP connection to " + Config.RemoteEndPointName + ". " + ex.Message);
                    }
                    return OzConnectionState.Disconnected;
                }
            }
        }

        /// <summary>
        /// Buffers are sized 64 * 1000 = 64000 bytes, the same as the receive buffer in
        /// OzP_TCPClient_StateObject. Clearing the lost-connection latch lets sends be accepted
        /// again. Setting sendAllowed releases the first Send.
        /// </summary>
        private OzConnectionState setupExistingClient()
        {
            Client.SendBufferSize = 64 * 1000;
            Client.ReceiveBufferSize = 64 * 1000;
            _openForSending = true;
            _connectionLost_GracefullDisconnect_NotPossible = false;
            EndpointAsString = Client.Client.RemoteEndPoint.ToString();
            if (!_receiving)
            {
                StartReceive();
            }
            sendAllowed.Set();
            return OzConnectionState.Connected;
        }

        /// <summary>
        /// The state becomes Connecting before BeginConnect, and the TcpClient is passed as the
        /// async state; ConnectCallback then finishes on a socket thread.
        /// </summary>
        private void createNewClient()
        {
            EndpointAsString = Config.RemoteHost + ":" + Config.RemotePort;
            Client = new TcpClient();
            System.Net.IPAddress remoteHostIP;

            if (!configureClient(out remoteHostIP))
            {
                SetConnectionState(OzConnectionState.Disconnected);
                return;
            }

            SetConnectionState(OzConnectionState.Connecting);
            Client.BeginConnect(remoteHostIP, Config.RemotePort, ConnectCallback, Client);
        }

        /// <summary>
        /// Returns false, with Client cleared and ip null, for a missing host, a port of zero or
        /// below, or an unresolvable host. The next PerformConnect then builds a fresh TcpClient.
        /// </summary>
        private bool configureClient(out System.Net.IPAddress ip)
        {
            _connectionLost_GracefullDisconnect_NotPossible = false;
            Client.SendBufferSize = 64 * 1000;
            Client.ReceiveBufferSize = 64 * 1000;
            if (Config is OzConf_P_TCPClient)
            {
                Client.NoDelay = (Config as OzConf_P_TCPClient).NoDelay;
            }

            // For example, port 0 or an empty host is rejected here, before any DNS lookup.
            if (string.IsNullOrEmpty(Config.RemoteHost) || Config.RemotePort <= 0)
            {
                if (LogConnectionErrors)
                {
                    OzLogger.Log(M.LogSource, LogLevel.Error,
                        ("[TCP client] Could not setup TCP connection to " + EndpointAsString + ". The hostname and the port cannot be empty."));
                }
                Client = null;
                ip = null;
                return false;
            }

            if (LogConnectionErrors)
            {
                OzLogger.Log(M.LogSource, LogLevel.Info, "[TCP client] Connecting to " + EndpointAsString + ".");
            }
            
            ip = getIP(Config.RemoteHost);

            // An unresolvable host closes and clears Client; the state becomes
            // Disconnected.
            if (ip == null)
            {
                if (LogConnectionErrors)
                {
                    OzLogger.Log(M.LogSource, LogLevel.Error, "[TCP client] Could not resolve network endpoint " + Config.RemoteHost + ".");
                }
                Client.Close();
                Client = null;
                return false;
            }

            return true;

        }

        private void ConnectCallback(IAsyncResult ar)
        {

            try
            {

                // This check runs before taking the lock: if a disconnect was requested or a
                // failure was latched while connecting, the result is dropped.
                if (ConnectionState == OzConnectionState.Disconnected
                    || ConnectionState == OzConnectionState.Disconnecting
                    || _connectionLost_GracefullDisconnect_NotPossible)
                    return;

                
                lock (_connectsync)
                {

                    // Client was cleared by closeClientIfPossible meanwhile, so the state is set
                    // to Disconnected and any waiting sender is woken.
                    if (Client == null)
                    {
                        SetConnectionState(OzConnectionState.Disconnected);
                        sendAllowed.Set();
                        return;
                    }

                    var client = ar.AsyncState as TcpClient;

                    if (client.Client == null) // object not created.
                    {
                        handleDisconnect("Could not establish TCP connection to " + Config.RemoteEndPointName + ".");
                        return;
                    }

                    // A refused or timed-out connect surfaces from EndConnect and is routed
                    // through handleDisconnect.
                    try
                    {
                        Client.EndConnect(ar);
                    }
                    catch (Exception ex)
                    {
                        handleDisconnect("OS Could not establish TCP connection to " + Config.RemoteEndPointName + ". " + ex.Message);
                        return;
                    }


                    if (_portManager != null)
                    {
                        // The local port number the OS picked is registered;
                        // closeClientAndReleaseStream releases the handler returned here.
                        _portHandler = _portManager.RegisterClientPort(this, System.Net.Sockets.ProtocolType.Tcp, (Client.Client.LocalEndPoint as System.Net.IPEndPoint).Port);
                    }


                    _localEndpoint = Client.Client.LocalEndPoint.ToString();

                    if (LogConnectionErrors)
                    {
                        OzLogger.Log(M.LogSource, LogLevel.Info, "Connected from " + _localEndpoint + " to " + EndpointAsString + ".");
                    }

                    clientReady();
                }
            }
            catch (Exception ex)
            {
                string msg = "Could not establish TCP connection to " + Config.RemoteEndPointName + ". Error: " + ex.Message;
                handleDisconnect(msg);
            }

        }

        /// <summary>
        /// The order matters: sending is opened and receiving started before Connected is
        /// announced, and only then is sendAllowed set, so a waiting Send finds a working socket.
        /// </summary>
        private void clientReady()
        {
            _openForSending = true;
            StartReceive();
            SetConnectionState(OzConnectionState.Connected);
            sendAllowed.Set();
        }

        /// <summary>
        /// One result is returned as is, and none gives null. With several results the first IPv4
        /// address wins; if all are IPv6, one is picked at random. Resolution errors are always
        /// logged as a warning and give null.
        /// </summary>
        private System.Net.IPAddress getIP(string hostnameOrIP)
        {
            try
            {
                var ips = System.Net.Dns.GetHostAddresses(hostnameOrIP);

                if (ips.Length == 1)
                {
                    return ips[0];
                }

                if (ips.Length == 0)
                {
                    return null;
                }

                foreach (var ip in ips)
                {
                    if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        return ip;
                    }
                }

                Random r = new Random();
                return ips[r.Next(0, ips.Length)];
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "[TCP client] Error while resolving " + hostnameOrIP + ". " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends are refused from here on. With no socket, waiting senders are simply released;
        /// otherwise the socket is closed and cleared.
        /// </summary>
        protected override void PerformDisconnect()
        {
            _openForSending = false;


            if (Client == null)
            {
                sendAllowed.Set();
                return;
            }

            closeClientIfPossible();
            
        }


        /// <summary>
        /// Latch set by the first failure so that later failures do nothing. configureClient and
        /// setupExistingClient clear it on reconnect, and PerformSendData rejects data while it is
        /// set.
        /// </summary>
        bool _connectionLost_GracefullDisconnect_NotPossible = false;

        /// <summary>
        /// Called from socket callbacks and send paths. A second call after the latch is set
        /// returns at once, after closing sending. The in-progress flag is cleared before the
        /// disconnect is passed to executeOnThread.
        /// </summary>
        private void handleDisconnect(string emsg)
        {
            _openForSending = false;

            if (_connectionLost_GracefullDisconnect_NotPossible) return;
            _connectionLost_GracefullDisconnect_NotPossible = true;
            Interlocked.Exchange(ref _sendingFlagForUpperLayers, 0);

            disconnectOnThread(emsg);
        }

        private void disconnectOnThread(string emsg)
        {
            executeOnThread("OzP_TCPClient/disconnectOnThrad", () =>
            {
                disconnectNow(emsg);
            });
        }

        /// <summary>
        /// Does nothing once the state is already Disconnected. A non-empty emsg is wrapped as
        /// "Connection to '&lt;remote&gt;' is down. &lt;emsg&gt;"; an empty one gives an empty
        /// message.
        /// </summary>
        private void disconnectNow(string emsg)
        {
            if (ConnectionState == OzConnectionState.Disconnected) return;

            _connectionLost_GracefullDisconnect_NotPossible = true;
            string msg = "";
            if (!String.IsNullOrEmpty(emsg)) msg = "Connection to '" + RemoteEndPoint + "' is down. " + emsg;
            
            // The desired state is kept (false), so a lost link can be reconnected; the socket is
            // closed here too in case PerformDisconnect did not reach it.
            Disconnect(msg, false);
            
            closeClientIfPossible();
        }

        /// <summary>
        /// Client is swapped to null under the lock, so of several concurrent callers only one gets
        /// the socket to close; the close itself runs outside the lock.
        /// </summary>
        private void closeClientIfPossible()
        {
            TcpClient clientCopy;

            lock (_connectsync)
            {

                if (Client == null) return;
                clientCopy = Client;
                Client = null;
            }

            closeClientAndReleaseStream(clientCopy);

        }

        /// <summary>
        /// The stream is closed only while the socket is connected, since GetStream throws
        /// otherwise. The port is released in finally even if closing the stream fails. Setting
        /// sendAllowed afterwards wakes a blocked Send, which then sees Client is null.
        /// </summary>
        private void closeClientAndReleaseStream(TcpClient clientCopy)
        {

            if (clientCopy == null) return;

            try
            {
                if (clientCopy.Connected)
                {
                    clientCopy.GetStream().Close();
                }
            }
            catch { }
            finally
            {
                if (_portManager != null)
                {
                    _portManager.ReleasePort(_portHandler);
                }
            }

            try
            {
                clientCopy.Close();
                clientCopy = null;

            }
            catch { }

            sendAllowed.Set();
            Interlocked.Exchange(ref _sendingFlagForUpperLayers, 0);
        }




        /// <summary>
        /// One state object, with its own 64000-byte buffer, is reused for every read of this loop.
        /// A failure to start reading goes through handleDisconnect.
        /// </summary>
        private void StartReceive()
        {
            try
            {
                _receiving = true;
                var state = new OzP_TCPClient_StateObject();
                Socket socket = Client.Client;
                state.Socket = socket;

                socket.BeginReceive(
                    state.Buffer, 0, OzP_TCPClient_StateObject.BufferSize, SocketFlags.None, ReceiveDataCallback, state
                );
            }
            catch (Exception ex)
            {
                string msg = "Error while starting to read data from " + GetRemoteEP() + ". " + ex.Message;
                handleDisconnect(msg);
            }
        }

        /// <summary>
        /// A socket that is no longer connected ends the loop silently. A positive count is copied
        /// into a new array of exactly that size (1500 bytes read gives a 1500-byte PDU), because
        /// the shared buffer is reused by the next BeginReceive. A count of 0 means the peer closed
        /// the connection.
        /// </summary>
        private void ReceiveDataCallback(IAsyncResult ar)
        {
                try
                {


                    OzP_TCPClient_StateObject state = (OzP_TCPClient_StateObject)ar.AsyncState;

                    if (!state.Socket.Connected)
                    {
                        return;
                    }

                    int bytesRead = state.Socket.EndReceive(ar);
                     
                    if (bytesRead > 0)
                    {
                        var data = new byte[bytesRead];
                        System.Buffer.BlockCopy(state.Buffer, 0, data, 0, bytesRead);
                        var pdu = new OzPDUString(data, bytesRead);

                        PerformDataReceivedOnThread(pdu);
                        var socket = state.Socket;
                        if (socket != null && socket.Connected)
                        {
                            socket.BeginReceive(state.Buffer, 0, OzP_TCPClient_StateObject.BufferSize, SocketFlags.None, ReceiveDataCallback, state);
                        }
                    }
                    else
                    {
                        handleDisconnect("Connection closed to " + GetRemoteEP() + ". Receiving cancelled.");
                    }
                }
                catch (Exception ex)
                {
                    handleDisconnect(ex.Message);
                }
        }

        /// <summary>
        /// True from just before BeginSend until SendCallback or closing clears the flag.
        /// </summary>
        public bool SendingInProgress
        {
            get
            {
                return Interlocked.Read(ref _sendingFlagForUpperLayers) == 1;
            }
        }

        public override bool IsSupportedDataTypeFromAbove(object data)
        {
            return data is OzPDU;
        }


        /// <summary>
        /// Rejects at once while the lost-connection latch is set. Otherwise Send runs
        /// synchronously, and may block on sendAllowed, before Pending is returned; the final
        /// outcome arrives through CallOnSubmitSuccessful or CallOnSubmitFailed.
        /// </summary>
        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            
            if (_connectionLost_GracefullDisconnect_NotPossible)
            {
                transferReferenceIDorErrorMessage = "Connection lost.";
                return OzProcResult.Rejected;
            }

            Send((OzPDU)data);

            transferReferenceIDorErrorMessage = "";
            return OzProcResult.Pending;
        }

        

        private void Send(OzPDU data)
        {
            try
            {
                // This early exit logs and raises a submit failure for this data.
                if (!_openForSending)
                {
                    if (LogDataTransmissionErrors)
                    {
                        OzLogger.Log(M.LogSource, LogLevel.Error,
                            "[TCP client] Error during data sending to " + GetRemoteEP() + ". The connection was disconnected.");
                        
                    }
                    CallOnSubmitFailed(data, "The connection to " + GetRemoteEP() + " is not open for sending.");
                    return;
                }

                // A missing socket while still open for sending is handled as a lost connection
                // and not reported per PDU.
                if (Client == null)
                {
                    if (LogDataTransmissionErrors)
                    {
                        OzLogger.Log(M.LogSource, LogLevel.Error,
                            "[TCP client] Error during data sending to " + GetRemoteEP() + ". Client was disconnected.");    
                    }

                    handleDisconnect("Error during data sending to " + GetRemoteEP() + ". Client was disconnected.");
                    return;
                }

                // The wait happens only while the socket is connected; Reset then claims the
                // single send slot. Client and both flags are checked again afterwards, because a
                // close may have happened during the wait.
                lock (_sendsync)
                {
                    
                    if (Client != null && Client.Connected)
                    {
                        sendAllowed.WaitOne();
                        sendAllowed.Reset();
                    }

                    if (Client == null)
                    {
                        CallOnSubmitFailed(data, "Connection lost to " + GetRemoteEP() + " while waiting for send access.");
                        return;
                    }

                    if ((_connectionLost_GracefullDisconnect_NotPossible  || !_openForSending))
                    {
                        CallOnSubmitFailed(data, "Connection lost to " + GetRemoteEP() + " while waiting for send access.");
                        return;
                    }
                    
                    if (Client.Connected)
                    {
                        var arr = data.Bytes;
                        var objSocket = Client.Client;

                        var state = new OzP_TCPClient_StateObject()
                                        {
                                            Data = data,
                                            Socket = objSocket,
                                        };

                        // Send timeout of 5 * 1000 = 5000 milliseconds.
                        objSocket.SendTimeout = 5 * 1000;

                        if (!objSocket.Connected)//if we try do disconnect, and we are sending at the same time, then the disconnect stream close will trigger a send exception.
                        {
                            Disconnect();
                            return;
                        }

                        // Raised just before BeginSend; SendCallback's finally, or closing the
                        // socket, drops it back to 0.
                        Interlocked.Exchange(ref _sendingFlagForUpperLayers, 1);

                        objSocket.BeginSend(
                            arr, 0, arr.Length, SocketFlags.None, SendCallback, state
                        );
                    }
                    else if (ConnectionState != OzConnectionState.Disconnected && ConnectionState != OzConnectionState.Disconnecting)
                    {
                        handleDisconnect("Connection lost to " + GetRemoteEP() + ", at Send function.");
                    }
                }
            }
            catch (Exception ex)
            {
                _openForSending = false;
                string eMsg = "Error during data sending to " + GetRemoteEP() + ", at send function. " + ex.Message;
                if (LogDataTransmissionErrors)
                {
                    OzLogger.Log(M.LogSource, LogLevel.Error, eMsg);
                }

                CallOnSubmitFailed(data, ex.Message);

                handleDisconnect(eMsg);


            }
        }

        /// <summary>
        /// sendAllowed is set first, so the next Send can proceed whatever the outcome here. A
        /// socket found unconnected while sending is still open means the link closed. Otherwise
        /// EndSend runs and success is reported with the PDU kept in the state object.
        /// </summary>
        private void SendCallback(IAsyncResult ar)
        {
            sendAllowed.Set();
            try
            {
                OzP_TCPClient_StateObject state = (OzP_TCPClient_StateObject)ar.AsyncState;


                if (!state.Socket.Connected && _openForSending)
                {
                    var eMsg = "Error during data sending to " + GetRemoteEP() + ", the link was closed.";
                    if (LogDataTransmissionErrors)
                    {
                        OzLogger.Log(M.LogSource, LogLevel.Warning, eMsg);
                    }
                    handleDisconnect(eMsg);
                    return;
                }
                
                state.Socket.EndSend(ar);
                CallOnSubmitSuccessful(state.Data, "");
                return;
            }
            catch (ObjectDisposedException)
            {
                handleSocketClosed();
                return;
            }
            catch (Exception ex)
            {
                handleSocketClosed(ex.Message);
                return;
            }
            finally
            {
                Interlocked.Exchange(ref _sendingFlagForUpperLayers, 0);
            }
        }

        /// <summary>
        /// Closes sending, logs only when LogDataTransmissionErrors is on, and then goes through
        /// handleDisconnect.
        /// </summary>
        private void handleSocketClosed(string message = "")
        {
            _openForSending = false;
            string eMsg = "Error while sending data to " + GetRemoteEP() + ". Connection closed. " + message;
            if (LogDataTransmissionErrors)
            {
                OzLogger.Log(M.LogSource, LogLevel.Warning, eMsg);
            }
            handleDisconnect(eMsg);
        }



        /// <summary>
        /// Disconnects first unless already disconnected or disconnecting, and removes this client
        /// from the manager before base disposal. ClientManager is cleared last.
        /// </summary>
        protected override void DisposeWithoutLock()
        {

            if (ConnectionState != OzConnectionState.Disconnected
                && ConnectionState != OzConnectionState.Disconnecting)
            {
                Disconnect();
            }

            RemoveReferenceFromClientManager();
            base.DisposeWithoutLock();
            ClientManager = null;
        }

        IOzTCPClient_Manager _manager = null;

        /// <summary>
        /// Does nothing unless the manager holds this ID, which the default mini manager never
        /// reports. A manager that implements IOzRemoveWithoutDispose uses that; otherwise Remove
        /// is called with DisposeAfterRemove true.
        /// </summary>
        public void RemoveReferenceFromClientManager()
        {
            if (_manager == null) return;
            if (!_manager.ContainsKey(ID)) return;

            var mng = _manager as IOzRemoveWithoutDispose;
            if (mng != null)
            {
                mng.RemoveWithoutDispose(this);
            }
            else
            {
                _manager.Remove(this, true);
            }
        }
    }
}
