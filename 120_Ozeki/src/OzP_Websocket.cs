/*
 * Implements a WebSocket layer on top of a lower protocol layer. It acts as a client when the
 * config is an OzConf_P_WebsocketClient and as a server otherwise. PerformConnect clears the
 * buffer and, for a client, sends the upgrade request below. ProcessDataReceivedFromLayerBelow
 * then routes incoming data by connection state: handshake data while Connecting, frames while
 * Connected. Completing the handshake builds the frame handler, which every send path needs and
 * which passes decoded text, binary, ping and close frames back through the On* callbacks. The
 * _innerStream buffer is shared under its own lock and is released on dispose.
 */
using Fleck;
using System;
using System.IO;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// The class of the Websocket protocol itself.
    /// </summary>
    [OzA_NiceTypeName("WebSocket Server")]
    [System.Runtime.Serialization.DataContract(Name = "OzP_Websocket", Namespace = "Ozeki")]
    public class OzP_Websocket : OzP
    {
        private enum OzHandshakeState
        {
            handshake, // processing handshake as server/client
            stream     // handshake completed; processing stream
        }

        /// <summary>
        /// Accumulates server-side handshake bytes until RequestParser can parse a complete
        /// request. It is also the lock object for the connect and handshake paths.
        /// </summary>
        private MemoryStream _innerStream;
        /// <summary>
        /// Stays null until a handshake completes. It frames outgoing data and decodes incoming
        /// frames.
        /// </summary>
        private IWebsocketHandler _handler;

        private OzP_Websocket.OzHandshakeState HandshakeState = OzP_Websocket.OzHandshakeState.handshake;

        /// <summary>
        /// Signalled when the connection has been disconnected
        /// </summary>
        public ManualResetEvent DisconnectEvent;

        /// <summary>
        /// Request of the connection
        /// </summary>
        public OzWebSocketHttpRequest ConnectionSetupRequest;

        /// <summary>
        /// Http session handling the connection
        /// </summary>
        public OzHttpSession Session;

        /// <summary>
        /// The identification of browser tab requesting connection 
        /// </summary>
        public string BrowserTabID;

        /// <summary>
        /// Path on the HTTP server where the WebSocket protocol is present. e.g.: ws://localhost/chat
        /// </summary>
        public string Path;

        /// <summary>
        /// WebSocket protocol which is used for configuration. e.g: ws://, wss:// 
        /// </summary>
        public OzWebsocketProtocol Protocol;

        /// <summary>
        /// The listening port
        /// </summary>
        public int Port;

        /// <summary>
        /// Whole address of the WebSocket server. e.g.: ws://localhost:8181
        /// </summary>
        public string URL;

        string _page;
        /// <summary>
        /// The requested web page
        /// </summary>
        public string Page
        {
            // The value is stored as set and is passed through OzHttpUtility.UrlDecode on each
            // read rather than once on assignment.
            get { return OzHttpUtility.UrlDecode(_page); }
            set { _page = value; }
        }

        /// <summary>
        /// Disconnection function that can be used if you want to break the Websocket connection
        /// </summary>
        public OzProcResult SendClose()
        {
            // Building a close frame needs the handler, so this throws before the handshake
            // instead of returning Error.
            if (_handler == null)
            {
                throw new InvalidOperationException("Cannot send before handshake");
            }

            // 1000 is the WebSocket normal-closure status code. The frame goes below directly,
            // without the IsConnected check that Send applies.
            var frame = _handler.FrameClose(1000);
            string transferReferenceIDorErrorMessage;
            return SendDataToLayerBelow(new OzPDU((frame)), out transferReferenceIDorErrorMessage);
        }

        public override bool IsSupportedConfig(OzConf_P account)
        {
            return true;
        }

        /// <summary>
        /// No configuration is required for connecting. That function always returns false.
        /// </summary>
        protected override bool IsConfigRequiredForConnection()
        {
            return false;
        }

        /// <summary>
        /// Connection opening function. By using this function we pass the Handshake request to the protocol below.
        /// </summary>
        protected override OzConnectionState PerformConnect()
        {
            // Leftover bytes from an earlier attempt are discarded, so the server-side parser
            // starts on a fresh request.
            lock (_innerStream) { _innerStream.SetLength(0); }

            // Only a client sends first. A server just waits in Connecting for the peer's upgrade
            // request.
            if (Config is OzConf_P_WebsocketClient websocketConfig)
            {
                HandshakeState = OzP_Websocket.OzHandshakeState.handshake;

                OzPDUString pdu = new OzPDUString(websocketConfig.GetRequest());

                string transferReferenceIDorErrorMessage;
                // If the lower layer rejects the request, the connection is reported Disconnected
                // instead of Connecting.
                if (SendDataToLayerBelow(pdu, out transferReferenceIDorErrorMessage) == OzProcResult.Error)
                    return OzConnectionState.Disconnected;
            }

            return OzConnectionState.Connecting;
        }

        /// <summary>
        /// Clears the buffered data and signals the "DisconnectEvent", if it is set.
        /// </summary> 
        protected override void CallOnDisconnected2()
        {
            // The stream is null after disposal, so nothing is cleared or signalled in that case.
            if (_innerStream == null)
                return;

            lock (_innerStream) { _innerStream.SetLength(0); }

            // DisconnectEvent is optional and is only set here, never reset, so a waiter stays
            // released after the first disconnect.
            if (DisconnectEvent != null)
                DisconnectEvent.Set();

        }

        protected override void PerformDisconnect()
        {
        }

        /// <summary>
        /// By using the function we can handle the incoming message of the websocket. 
        /// While the connection is being set up, the incoming data is processed as the handshake.
        /// </summary>
        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            try
            {
                // A non-OzPDU input makes this cast throw. The catch below swallows that and any
                // handler error and returns the default result.
                OzPDU pdu = (OzPDU)data;
                byte[] pduBytes = pdu.Bytes;

                switch (ConnectionState.Get)
                {
                    case OzConnectionState.Connecting:
                        // A client reads the response as text, so the data must be an OzPDUString.
                        // A server accumulates raw bytes.
                        if (Config is OzConf_P_WebsocketClient)
                            handleIncomingData_Connecting_As_Client((OzPDUString)data);
                        else
                            handleIncomingData_Connecting_As_Server(pduBytes);
                        break;
                    case OzConnectionState.Connected:
                        handleIncomingData_Receive(pduBytes);
                        break;
                    case OzConnectionState.Disconnected:
                        return default(PDUReceivedResultType);

                }
                // Every path returns the default result value, so the return does not tell the
                // caller which case ran.
                return default(PDUReceivedResultType);
            }
            catch
            {
                return default(PDUReceivedResultType);
            }

        }

        private void handleIncomingData_Connecting_As_Client(OzPDUString pduData)
        {
            try
            {
                lock (_innerStream)
                {
                    OzWebSocketHttpRequest request = new OzWebSocketHttpRequest();
                    // Splitting on CR and LF with empty entries removed gives one entry per header
                    // line. Entry 0 is the status line, which the loop skips.
                    string[] headerRows = pduData.Str.Split(new[] { "\r", "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    bool websocketVersionOk = false;
                    for (int i = 1; i < headerRows.Length; i++)
                    {
                        // Splitting only at the first colon keeps colons inside values such as
                        // URLs. A line without a colon makes split[1] throw; the catch swallows it
                        // and the state stays Connecting.
                        string[] split = headerRows[i].Split(new[] { ':' }, 2);

                        string name = split[0];
                        string value = split[1].Trim();

                        request.Headers.Add(name, value);

                        if (name == "Sec-WebSocket-Version")
                            websocketVersionOk = true;
                    }

                    // When the response has no Sec-WebSocket-Version header, the configured
                    // version is added, so the request given to the factory always carries one.
                    if (!websocketVersionOk)
                        request.Headers.Add("Sec-WebSocket-Version", ((OzConf_P_WebsocketClient)Config).Version);

                    _handler = OzWebsocketHandlerFactory.BuildHandler(request, OnReceiveMessage, OnClose, OnBinary, OnPing, OnPong);

                    // Connected is set right after the handler is built, so the next incoming PDU
                    // is treated as frame data.
                    SetConnectionState(OzConnectionState.Connected, null);

                }

            }
            catch { }

        }

        private void handleIncomingData_Connecting_As_Server(byte[] pduBytes)
        {
            try
            {
                lock (_innerStream)
                {
                    // Bytes are appended because a handshake request may arrive split across
                    // several PDUs.
                    _innerStream.Write(pduBytes, 0, pduBytes.Length);

                    // The whole buffer is reparsed on each call. A null result means the request
                    // is still incomplete, and the bytes stay buffered for the next call.
                    OzWebSocketHttpRequest request = RequestParser.Parse(_innerStream.ToArray());

                    if (request == null)
                        return;

                    // The buffer is cleared only once a full request has been parsed.
                    _innerStream.SetLength(0);

                    _handler = OzWebsocketHandlerFactory.BuildHandler(request, OnReceiveMessage, OnClose, OnBinary, OnPing, OnPong);
                    // The handshake response built by the handler is sent below before the state
                    // becomes Connected.
                    OzPDU pduDat = new OzPDU(_handler.CreateHandshake(null));
                    string refID;
                    SendDataToLayerBelow(pduDat, out refID);

                    ConnectionSetupRequest = request;

                    SetConnectionState(OzConnectionState.Connected, null);

                }

            }
            catch { }

        }

        private void handleIncomingData_Receive(byte[] pduBytes)
        {
            try
            {
                // Decoded messages come back through OnReceiveMessage, OnBinary, OnClose, OnPing
                // and OnPong. Decoding errors are swallowed.
                _handler.Receive(pduBytes);
            }
            catch { }
        }

        private void OnReceiveMessage(string message)
        {
            // Text frames go up as OzPDUString and binary frames as OzPDU, so upper layers can
            // tell them apart by type.
            CallOnDataReceived(new OzPDUString(message));
        }

        private void OnClose(OzWebSocketHttpRequest request)
        {
            // A peer's close frame is answered with a normal-closure frame. The connection state
            // is not changed here.
            SendClose();
        }

        private void OnBinary(byte[] message)
        {
            CallOnDataReceived(new OzPDU(message));
        }

        private void OnPing(byte[] message)
        {
            // A ping is answered with a pong carrying the same payload.
            SendPong(message);
        }

        private void OnPong(byte[] message)
        {
            //ping responded with pong
        }

        public void SendPing(byte[] message)
        {
            Send(message, _handler.FramePing);
        }

        public void SendPong(byte[] message)
        {
            Send(message, _handler.FramePong);
        }

        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            // Any data object is sent as a text frame of its ToString() result. The out value is
            // always an empty string.
            OzProcResult result = Send(data.ToString());
            transferReferenceIDorErrorMessage = "";
            return result;
        }

        /// <summary>
        /// With this function the message can be sent (From server to client or as a client). But the server can only send message when the client connected to it.
        /// </summary>
        public OzProcResult Send(string message)
        {
            return Send(message, _handler.FrameText);
        }

        /// <summary>
        /// By using this function the messages can also be sent in binary format.
        /// </summary>
        public OzProcResult Send(byte[] message)
        {
            return Send(message, _handler.FrameBinary);
        }

        /// <summary>
        /// Builds the frame of the message and passes it to the layer below.
        /// </summary>
        private OzProcResult Send<T>(T message, Func<T, byte[]> createFrame)
        {
            // Before the handshake this throws. After it, data is framed only while connected;
            // otherwise Error is returned without building a frame.
            if (_handler == null)
            {
                throw new InvalidOperationException("Cannot send before handshake");
            }

            if (this.IsConnected)
            {
                var frame = createFrame(message);
                string transferReferenceIDorErrorMessage;
                return SendDataToLayerBelow(new OzPDU((frame)), out transferReferenceIDorErrorMessage);
            }
            else
            {
                return OzProcResult.Error;
            }
        }

        public OzP_Websocket() : base("P:WebSocket")
        {
            init();
        }

        /// <summary>
        /// The account name is appended to the layer name, so an account named A gives "P:WebSocket
        /// (A)".
        /// </summary>
        public OzP_Websocket(OzConf_P acc) : base(acc, "P:WebSocket (" + acc.Name + ")")
        {
            init();
        }

        void init()
        {
            // Both constructors create the buffer here, because the connect and receive paths lock
            // on it.
            _innerStream = new MemoryStream();
        }

        protected override void DisposeWithoutLock()
        {
            // The buffer is released before base disposal runs. Afterwards _innerStream is null,
            // which CallOnDisconnected2 checks for.
            disposeInnerStream();

            base.DisposeWithoutLock();
        }


        private void disposeInnerStream()
        {
            if ((_innerStream == null))
                return;

            _innerStream.Dispose(); _innerStream = null;
        }
    }
}
