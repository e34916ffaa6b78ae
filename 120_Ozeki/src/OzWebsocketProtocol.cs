namespace Ozeki
{
    /// <summary>
    /// The URL scheme of a websocket: plain (ws) or over TLS (wss).
    /// </summary>
    public enum OzWebsocketProtocol
    {
        [OzA_NiceTypeName("ws")]
        WS,
        [OzA_NiceTypeName("wss")]
        WSS
    }
}
