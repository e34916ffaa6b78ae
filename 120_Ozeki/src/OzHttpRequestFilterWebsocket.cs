using System;

namespace Ozeki
{
    /// <summary>
    /// Hands websocket upgrade requests to the websocket services registered with the websocket
    /// server; other requests pass on.
    /// </summary>
    public class OzHttpRequestFilterWebsocket : OzHttpRequestFilter
    {
        private static readonly Lazy<OzHttpRequestFilterWebsocket> _instance = new Lazy<OzHttpRequestFilterWebsocket>(() => new OzHttpRequestFilterWebsocket());

        public static OzHttpRequestFilterWebsocket Instance => _instance.Value;

        private OzHttpRequestFilterWebsocket() { }

        public override string Name => "Websocket";

        public override bool ProcessHttpRequest(IOzHttpListenerContext context)
        {
            if (!context.Request.IsWebSocketRequest)
                return false;
            return OzWebsocketServerDotnet.Instance.ConnectClient(context, out _);
        }
    }
}
