using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// This class derives from OzConf_P, whose specialities are applied for multi-step communication protocols.	
    /// </summary>
    [DataContract(Name = "OzConf_P_Proxy", Namespace = "Ozeki")]
    public class OzConf_P_Proxy : OzConf_P
    {
        /// <summary>
        /// Protocol name parameter
        /// </summary>
        public string ProtocolName { get; private set; }
        /// <summary>
        /// Port for listen
        /// </summary>
        public int ListenPort { get; private set; }
        /// <summary>
        /// Protocol parameter
        /// </summary>
        public string HostProtocol { get; set; }
        /// <summary>
        /// Host address parameter
        /// </summary>
        public string Host { get; set; }
        /// <summary>
        /// Port parameter
        /// </summary>
        public int HostPort { get; set; }
        /// <summary>
        /// An event, called when client connects
        /// </summary>
        public event EventHandler<OzProxyConnEventArgs> OnClientConnected;
        /// <summary>
        /// An event called when client disconnects
        /// </summary>
        public event EventHandler<OzProxyConnEventArgs> OnClientDisconnected;
        /// <summary>
        /// An event called when client transfers data
        /// </summary>
        public event EventHandler<OzPDUTransferEventArgs> OnClientDataReceived;
        /// <summary>
        /// An event called when server transfers data
        /// </summary>
        public event EventHandler<OzPDUTransferEventArgs> OnServerDataReceived;
        /// <summary>
        /// Dictionary to store client buffer messages
        /// </summary>
        public System.Collections.Concurrent.ConcurrentDictionary<ProxyConnectionPair, StringBuilder> ClientBufferMessages { get; private set; }
        /// <summary>
        /// Dictionary to store server buffer messages
        /// </summary>
        public System.Collections.Concurrent.ConcurrentDictionary<ProxyConnectionPair, StringBuilder> ServerBufferMessages { get; private set; }
        /// <summary>
        /// Dictionary to store all messages
        /// </summary>
        public System.Collections.Concurrent.ConcurrentDictionary<ProxyConnectionPair, StringBuilder> LogMessages { get; private set; }
        /// <summary>
        /// Manager object to handle client related events
        /// </summary>
        private OzClientManager connectionManagerServer;
        /// <summary>
        /// List of ProxyConnectionPair object.
        /// </summary>
        private List<ProxyConnectionPair> _connPairs;
        /// <summary>
        /// List of ProxyConnectionPair object.
        /// </summary>
        public IEnumerable<ProxyConnectionPair> ConnPairs { get { return _connPairs; } }
        /// <summary>
        /// Listening TCP server created by StartListen; StopListen assumes StartListen has already
        /// run, or this is still null.
        /// </summary>
        private OzP _myServer;
        /// <summary>
        /// Manager object to handle server related events
        /// </summary>
        private OzClientManager connectionManagerClient;
        /// <summary>
        /// Guards _connPairs. The concurrent dictionaries are not guarded by it; each keeps its own
        /// thread safety.
        /// </summary>
        private object _sync = new object();
        /// <summary>
        /// Suffix for the next outgoing client config name, so each remote link gets a distinct
        /// name such as "&lt;HostProtocol&gt; client1", "client2". StopListen resets it to 1.
        /// </summary>
        private int _count = 1;
        /// <summary>
        /// OzConf_P_Proxy's constructor.
        /// </summary>
        public OzConf_P_Proxy(string protocolname, int listenOnPort) : base(protocolname + "://+:" + listenOnPort)
        {
            this.ProtocolName = protocolname;
            this.ListenPort = listenOnPort;
            this._connPairs = new List<ProxyConnectionPair>();

            // The three dictionaries are keyed by connection pair. Entries are created lazily on
            // first data or first send and removed when the client side disconnects.
            ClientBufferMessages = new System.Collections.Concurrent.ConcurrentDictionary<ProxyConnectionPair, StringBuilder>();
            ServerBufferMessages = new System.Collections.Concurrent.ConcurrentDictionary<ProxyConnectionPair, StringBuilder>();
            LogMessages = new System.Collections.Concurrent.ConcurrentDictionary<ProxyConnectionPair, StringBuilder>();

            // Incoming client sockets report through this manager: connect opens the remote link,
            // data is buffered, disconnect tears the pair down.
            connectionManagerServer = new OzClientManager();
            connectionManagerServer.OnClientConnected += MyAccManServerConnected;
            connectionManagerServer.OnClientDisconnected += MyAccManServerDisconnected;
            connectionManagerServer.OnClientDataReceived += MyAccManServerDataReceived;

            // Remote links report only disconnect and data here. There is no connect handler,
            // because the pair is registered before the remote Connect is called.
            connectionManagerClient = new OzClientManager();
            connectionManagerClient.OnClientDisconnected += MyAccManClientDisconnected;
            connectionManagerClient.OnClientDataReceived += MyAccManClientDataReceived;
        }

        /// <summary>
        /// Connecting server and start listening for client connection.
        /// </summary>
        public void StartListen()
        {
            // The server config is named "<protocol> proxy server". MyAccManServerConnected
            // compares against this name to tell the listener itself from accepted client
            // connections.
            OzConf_P_Server conf = new OzConf_P_Server("Proxy config", ProtocolName + " proxy server", ListenPort, true);
            _myServer = new OzP_TCPServer(conf);
            _myServer.ClientManager = connectionManagerServer;
            _myServer.Connect();
        }

        /// <summary>
        /// Disconnect all client and stop listening.
        /// </summary>
        public void StopListen()
        {
            // Only the client side is disconnected here. The remote side is closed through
            // MyAccManServerDisconnected when the client manager reports the drop.
            lock (_sync)
            {
                foreach (ProxyConnectionPair connPair in _connPairs)
                {
                    connPair.ConnClient.Disconnect();
                }
            }
            _myServer.Disconnect();
            // The name counter restarts, so remote client names repeat after a stop and start.
            _count = 1;
        }

        /// <summary>
        /// Client data received event to handle data received by client
        /// </summary>
        private void MyAccManServerDataReceived(object sender, OzPDUTransferEventArgs e)
        {
            // The pair can be null if the connection has already been removed from the list. A
            // null key makes the dictionary calls throw ArgumentNullException.
            ProxyConnectionPair connPair = GetConnectionPair(e.Protocol);
            // ContainsKey followed by TryAdd is not atomic, but the TryAdd result is ignored and
            // the indexer then reads whichever builder won, so two concurrent callers still share
            // one buffer.
            if (!ClientBufferMessages.ContainsKey(connPair))
            {
                ClientBufferMessages.TryAdd(connPair, new StringBuilder());
            }
            StringBuilder client = ClientBufferMessages[connPair];
            // Each received PDU is stored as one CRLF-terminated line until SendToServer flushes
            // the buffer. A null PDU adds an empty line.
            lock (_sync)
            {
                client.Append(e.PDU?.ToString() + "\r\n");
            }
            OnClientDataReceived.Raise(this, e);
        }

        /// <summary>
        /// Client connected event
        /// </summary>
        private void MyAccManServerConnected(object sender, OzConnEventArgs e)
        {
            string e_record = (e.ConnHandler as OzP).Config.RecursiveName();
            StringBuilder record = new StringBuilder();
            record.Append(ProtocolName).Append(" proxy server://+:").Append(ListenPort);
            if (e_record != record.ToString())
            {
                // ConnectToRemoteServer appends the new pair. Taking Last() afterwards relies on
                // no other pair being added between these two lock sections.
                ConnectToRemoteServer(e);
                ProxyConnectionPair connPair;
                lock (_sync)
                {
                    connPair = _connPairs.Last();
                }
                OnClientConnected.Raise(this, new OzProxyConnEventArgs(connPair));
            }
        }

        /// <summary>
        /// Client disconnected event
        /// </summary>
        private void MyAccManServerDisconnected(object sender, OzConnEventArgs e)
        {
            ProxyConnectionPair connPair = null;
            lock (_sync)
            {
                // Client disconnects are matched by reference against the client side of each
                // pair. An unknown handler is ignored.
                foreach (ProxyConnectionPair item in _connPairs)
                {
                    if (item.ConnClient == e.ConnHandler)
                    {
                        connPair = item;
                        break;
                    }
                }
            }
            if (connPair == null)
            {
                return;
            }
            // The remote link is closed before the buffers and the pair entry are dropped. Any
            // server data that arrives in between finds no pair.
            connPair.ConnServer.Disconnect();
            StringBuilder remove;
            LogMessages.TryRemove(connPair, out remove);
            ClientBufferMessages.TryRemove(connPair, out remove);
            ServerBufferMessages.TryRemove(connPair, out remove);
            lock (_sync)
            {
                _connPairs.Remove(connPair);
            }
            OnClientDisconnected.Raise(this, new OzProxyConnEventArgs(connPair));
        }

        /// <summary>
        /// If client connected this method connect proxy and remote server
        /// </summary>
        private void ConnectToRemoteServer(OzConnEventArgs e)
        {
            // Example: HostProtocol "tcp" with _count 3 gives the config name "tcp client3". The
            // counter is read and bumped outside _sync.
            StringBuilder record = new StringBuilder();
            record.Append(HostProtocol).Append(" client").Append(this._count);
            OzConf_P_Client myConfClient = new OzConf_P_Client(record.ToString(), Host, HostPort);
            _count++;
            OzP_TCPClient connServer = new OzP_TCPClient(myConfClient);
            connServer.ClientManager = connectionManagerClient;
            lock (_sync)
            {
                // The pair is added before Connect is called, so remote data or disconnect events
                // raised during connecting can already find it. Connect runs while holding _sync.
                _connPairs.Add(new ProxyConnectionPair(e.ConnHandler as OzP, connServer));
                _connPairs.Last().ConnServer.Connect();
            }
        }

        /// <summary>
        /// Server disconnected this method handles disconnecting
        /// </summary>
        private void MyAccManClientDisconnected(object sender, OzConnEventArgs e)
        {
            ProxyConnectionPair connPair = null;
            lock (_sync)
            {
                foreach (ProxyConnectionPair item in _connPairs)
                {
                    // A remote drop is matched on the server side. Only the client is disconnected
                    // here; cleanup then runs through MyAccManServerDisconnected.
                    if (item.ConnServer == e.ConnHandler)
                    {
                        connPair = item;
                        break;
                    }
                }
            }
            if (connPair == null)
            {
                return;
            }
            Disconnect(connPair);
        }

        /// <summary>
        /// Server transfers data event
        /// </summary>
        private void MyAccManClientDataReceived(object sender, OzPDUTransferEventArgs e)
        {
            ProxyConnectionPair connPair = GetConnectionPair(e.Protocol);
            // This mirrors MyAccManServerDataReceived for the remote direction and has the same
            // null-pair and lazy-add behaviour.
            if (!ServerBufferMessages.ContainsKey(connPair))
            {
                ServerBufferMessages.TryAdd(connPair, new StringBuilder());
            }
            StringBuilder server = ServerBufferMessages[connPair];
            lock (_sync)
            {
                server.Append(e.PDU?.ToString() + "\r\n");
            }
            OnServerDataReceived.Raise(this, e);
        }

        /// <summary>
        /// This method send message to server from the client
        /// </summary>
        public void SendToServer(OzP connClient)
        {
            // This flushes everything buffered from the client as a single string PDU to the
            // remote host, logs it with a "client:" prefix, and then empties the buffer.
            lock (_sync)
            {
                foreach (ProxyConnectionPair connPair in _connPairs)
                {
                    if (connPair.ConnClient == connClient)
                    {
                        ProxyConnectionPair curr = GetConnectionPair(connClient);
                        // This indexer throws KeyNotFoundException if no data has arrived from
                        // this client yet, because buffers are only created on receipt.
                        StringBuilder buffer = ClientBufferMessages[curr];
                        OzPDU send = new OzPDUString(buffer.ToString());
                        connPair.ConnServer.SendData(send);
                        if (!LogMessages.ContainsKey(curr))
                        {
                            LogMessages.TryAdd(curr, new StringBuilder());
                        }
                        StringBuilder output = LogMessages[curr];
                        output.Append("client: " + send + "\r\n");
                        buffer.Clear();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sending modified message to remote server
        /// </summary>
        /// <param name="modifiedMessage"></param>
        public void SendToServer(OzP connClient, string modifiedMessage)
        {
            // This sends caller-supplied text in place of the buffered data. The buffer is still
            // cleared, so the original client data is discarded.
            lock (_sync)
            {
                foreach (ProxyConnectionPair connPair in _connPairs)
                {
                    if (connPair.ConnClient == connClient)
                    {
                        ProxyConnectionPair curr = GetConnectionPair(connClient);
                        OzPDU send = new OzPDUString(modifiedMessage);
                        connPair.ConnServer.SendData(send);
                        if (!LogMessages.ContainsKey(curr))
                        {
                            LogMessages.TryAdd(curr, new StringBuilder());
                        }
                        StringBuilder output = LogMessages[curr];
                        output.Append("client: " + send + "\r\n");
                        // Unlike the unmodified overload, a missing buffer is tolerated here.
                        if (ClientBufferMessages.ContainsKey(curr))
                        {
                            StringBuilder buffer = ClientBufferMessages[curr];
                            buffer.Clear();
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// This method send message to client from the server
        /// </summary>
        public void SendToClient(OzP connServer)
        {
            // This flushes buffered remote data to the client. It throws KeyNotFoundException if
            // nothing has been received from the server yet.
            lock (_sync)
            {
                foreach (ProxyConnectionPair connPair in _connPairs)
                {
                    if (connPair.ConnServer == connServer)
                    {
                        ProxyConnectionPair curr = GetConnectionPair(connServer);
                        StringBuilder buffer = ServerBufferMessages[curr];
                        OzPDU send = new OzPDUString(buffer.ToString());
                        string ret;
                        // The returned string from this SendData overload is not used.
                        connPair.ConnClient.SendData(send, out ret);
                        if (!LogMessages.ContainsKey(curr))
                        {
                            LogMessages.TryAdd(curr, new StringBuilder());
                        }
                        StringBuilder output = LogMessages[curr];
                        output.Append("server: " + send + "\r\n");
                        buffer.Clear();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sending modified message to client
        /// </summary>
        /// <param name="modifiedMessage"></param>
        public void SendToClient(OzP connServer, String modifiedMessage)
        {
            // Here SendData is called before the pair lookup. This is the reverse of the order in
            // the client-direction overload, but the effect is the same.
            lock (_sync)
            {
                foreach (ProxyConnectionPair connPair in _connPairs)
                {
                    if (connPair.ConnServer == connServer)
                    {
                        OzPDU send = new OzPDUString(modifiedMessage);
                        connPair.ConnClient.SendData(send);
                        ProxyConnectionPair curr = GetConnectionPair(connServer);
                        if (!LogMessages.ContainsKey(curr))
                        {
                            LogMessages.TryAdd(curr, new StringBuilder());
                        }
                        StringBuilder output = LogMessages[curr];
                        output.Append("server: " + send + "\r\n");
                        if (ServerBufferMessages.ContainsKey(curr))
                        {
                            StringBuilder buffer = ServerBufferMessages[curr];
                            buffer.Clear();
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Disconnect
        /// </summary>
        public void Disconnect(ProxyConnectionPair connectionPair)
        {
            // Only the client side is closed. The server side and the buffers are released when
            // the client manager reports the disconnect.
            connectionPair.ConnClient.Disconnect();
        }

        /// <summary>
        /// Returns the connection pair that holds the given connection on either side.
        /// </summary>
        /// <param name="conn">The client or server connection to look for.</param>
        /// <returns>
        /// The matching connection pair, or null if there is none.
        /// </returns>
        private ProxyConnectionPair GetConnectionPair(OzP conn)
        {
            // The lock is re-entrant, so callers that already hold _sync can use this method.
            lock (_sync)
            {
                foreach (ProxyConnectionPair item in _connPairs)
                {
                    if (item.ConnClient == conn || item.ConnServer == conn)
                    {
                        return item;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Event arguments that carry the connection pair used by the proxy server.
    /// </summary>
    public class OzProxyConnEventArgs : EventArgs
    {
        /// <summary>
        /// Represent the current connection pair object
        /// </summary>
        public ProxyConnectionPair ConnPair { get; private set; }

        /// <summary>
        /// OzProxyConnEventArgs constructor
        /// </summary>
        public OzProxyConnEventArgs(ProxyConnectionPair connPair)
        {
            this.ConnPair = connPair;
        }
    }

    /// <summary>
    /// This class contains two connection, which is used by proxy server.
    /// </summary>
    public class ProxyConnectionPair
    {
        /// <summary>
        /// Client connection object
        /// </summary>
        public OzP ConnClient { get; private set; }
        /// <summary>
        /// Server connection object
        /// </summary>
        public OzP ConnServer { get; private set; }

        /// <summary>
        /// ProxyConnectionPair constructor
        /// </summary>
        public ProxyConnectionPair(OzP client, OzP server)
        {
            this.ConnClient = client;
            this.ConnServer = server;
        }
    }
}
