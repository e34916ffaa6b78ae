/*
 * Read-only view of one WebSocket connection: handshake values such as origin, host, path and
 * subprotocols, the client's address and port, cookies, headers and a Guid identifier.
 */
using System.Collections.Generic;

namespace Fleck
{
    public interface IWebSocketConnectionInfo
    {
        string SubProtocol { get; }
        string Origin { get; }
        string Host { get; }
        string Path { get; }
        string ClientIpAddress { get; }
        int ClientPort { get; }
        IDictionary<string,string> Cookies { get; }
        IDictionary<string,string> Headers { get; }
        System.Guid Id { get; }
        string NegotiatedSubProtocol { get; }
    }
}
