/*
 * Runs one websocket connection per instance. PerformConnect builds the URI from the configuration
 * and Path, starts connectAndReceive without awaiting it, and reports Connecting; the receive loop
 * later sets Connected or Disconnected itself. Incoming fragments are reassembled into whole
 * messages and passed up as string or binary PDUs, and PerformSendData writes each outgoing
 * message as one frame on the current socket. _socket holds only the newest socket, or null, and
 * closeSocket clears it before aborting, so a loop left over from an earlier socket ends without
 * touching the connection state.
 */
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Ozeki
{
    /// <summary>
    /// Websocket client at the bottom of a protocol stack, on .NET's ClientWebSocket: connects to
    /// Protocol://RemoteHost:RemotePort/ of its configuration, passes text and binary messages
    /// up and sends what the layer above gives it. The client manager keeps track of the open
    /// clients.
    /// </summary>
    [OzA_NiceTypeName("WebSocket client")]
    [System.Runtime.Serialization.DataContract(Name = "OzP_WebsocketClientDotNet", Namespace = "Ozeki")]
    public class OzP_WebsocketClientDotNet : OzP
    {
        /// <summary>
        /// Static, so one manager holds the open clients of every instance. An instance is added
        /// only after its handshake succeeds and is removed when its receive loop ends.
        /// </summary>
        private static readonly IOzWebsocketClient_Manager clientManager = OzWebsocketClientDetNet_ManagerFactory.CreateWebsocketClientManager();

        /// <summary>
        /// Replaced on every connect and cleared by closeSocket. Readers copy it to a local first,
        /// because another thread may swap it meanwhile.
        /// </summary>
        private ClientWebSocket _socket;
        private CancellationTokenSource _cts;

        /// <summary>
        /// Path and query after the host, e.g. "/chat".
        /// </summary>
        public string Path = "/";

        public OzP_WebsocketClientDotNet() : base("P:WebsocketClient")
        {
        }

        public OzP_WebsocketClientDotNet(OzConf_P conf) : base(conf, "P:WebsocketClient (" + conf.Name + ")")
        {
        }

        private OzConf_P_WebsocketClientDotNet conf
        {
            get { return Config as OzConf_P_WebsocketClientDotNet; }
        }

        public override bool IsSupportedConfig(OzConf_P account)
        {
            return account is OzConf_P_WebsocketClientDotNet;
        }

        protected override bool IsConfigRequiredForConnection()
        {
            return true;
        }

        protected override OzConnectionState PerformConnect()
        {
            var c = conf;
            if (c == null)
                return OzConnectionState.Disconnected;
            // Any previous socket is aborted and its token cancelled first, so at most one receive
            // loop per instance stays live.
            closeSocket();
            _socket = new ClientWebSocket();
            _cts = new CancellationTokenSource();
            var uri = new Uri((string.IsNullOrEmpty(c.Protocol) ? "wss" : c.Protocol) + "://" + c.RemoteHost + ":" + c.RemotePort + (Path.StartsWith("/") ? Path : "/" + Path));
            // Not awaited: the method returns Connecting at once, and the task reports the outcome
            // through SetConnectionState.
            _ = connectAndReceive(_socket, uri, _cts.Token);
            return OzConnectionState.Connecting;
        }

        private async Task connectAndReceive(ClientWebSocket socket, Uri uri, CancellationToken ct)
        {
            try
            {
                await socket.ConnectAsync(uri, ct);
            }
            catch (Exception e)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Cannot connect to " + uri + ". " + e.Message);
                SetConnectionState(OzConnectionState.Disconnected, e.Message);
                return;
            }
            clientManager.Add(this);
            SetConnectionState(OzConnectionState.Connected);

            // Fragments are appended to message until EndOfMessage. A 40000-byte message arrives
            // as 16384 + 16384 + 7232 bytes and is passed up once, as one PDU.
            var buffer = new byte[16384];
            var message = new System.IO.MemoryStream();
            try
            {
                while (socket.State == WebSocketState.Open && !ct.IsCancellationRequested)
                {
                    var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), ct);
                    if (result.MessageType == WebSocketMessageType.Close)
                        break;
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage)
                        continue;
                    byte[] data = message.ToArray();
                    // Reset so the next message starts empty, while the stream keeps its capacity.
                    message.SetLength(0);
                    if (result.MessageType == WebSocketMessageType.Text)
                        CallOnDataReceived(new OzPDUString(Encoding.UTF8.GetString(data)));
                    else
                        CallOnDataReceived(new OzPDU(data));
                }
            }
            catch (Exception e)
            {
                // A cancelled token means closeSocket ended the loop on purpose, so only
                // unexpected ends are logged.
                if (!ct.IsCancellationRequested)
                    OzLogger.Log(M.LogSource, LogLevel.Debug, "Websocket closed. " + e.Message);
            }
            clientManager.Remove(this, false);
            // Only the current socket may report Disconnected. A loop whose socket was replaced by
            // a newer connect stays silent.
            if (socket == _socket)
                SetConnectionState(OzConnectionState.Disconnected, "Websocket closed.");
        }

        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            transferReferenceIDorErrorMessage = "";
            var socket = _socket;
            if (socket == null || socket.State != WebSocketState.Open)
            {
                transferReferenceIDorErrorMessage = "Websocket is not connected.";
                return OzProcResult.Rejected;
            }
            try
            {
                // Anything that is not an OzPDU, and any OzPDUString, goes as a Text frame. Other
                // PDUs go as Binary with their raw bytes, and non-PDU objects are sent as the
                // UTF-8 of ToString.
                bool text = !(data is OzPDU) || data is OzPDUString;
                byte[] bytes = data is OzPDUString s ? Encoding.UTF8.GetBytes(s.Str) : data is OzPDU pdu ? pdu.Bytes : Encoding.UTF8.GetBytes(data?.ToString() ?? "");
                // ClientWebSocket allows one send at a time, so sends on the same socket are
                // serialized here, and each one blocks until its frame is written.
                lock (socket)
                    socket.SendAsync(new ArraySegment<byte>(bytes), text ? WebSocketMessageType.Text : WebSocketMessageType.Binary, true, CancellationToken.None).GetAwaiter().GetResult();
                return OzProcResult.Successful;
            }
            catch (Exception e)
            {
                transferReferenceIDorErrorMessage = e.Message;
                return OzProcResult.Rejected;
            }
        }

        protected override void PerformDisconnect()
        {
            closeSocket();
        }

        private void closeSocket()
        {
            var socket = _socket;
            // Cleared before Abort, so the ending receive loop sees socket != _socket and leaves
            // the connection state to the caller.
            _socket = null;
            try { _cts?.Cancel(); } catch { }
            try { socket?.Abort(); socket?.Dispose(); } catch { }
        }

        protected override void DisposeWithoutLock()
        {
            closeSocket();
            base.DisposeWithoutLock();
        }
    }
}
