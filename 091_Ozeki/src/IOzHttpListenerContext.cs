using System.Net.WebSockets;

namespace Ozeki
{
    /// <summary>
    /// HTTP listener context.
    /// </summary>
    public interface IOzHttpListenerContext
    {
        //
        // Summary:
        //     Gets the request that represents a client's request
        //     for a resource.
        //
        // Returns:
        //     An IOzHttpListenerRequest that represents the client request.
        IOzHttpListenerRequest Request { get; }

        //
        // Summary:
        //     Gets the response that represents a response to a
        //     client's request.
        //
        // Returns:
        //     An IOzHttpListenerResponse that is used to send a response back to
        //     the client.
        IOzHttpListenerResponse Response { get; }

        //
        // Summary:
        //     Accepts a WebSocket connection as an asynchronous operation.
        //
        // Parameters:
        //   subProtocol:
        //     The supported WebSocket sub-protocol.
        //
        // Returns:
        //     A System.Threading.Tasks.Task`1 object that represents the asynchronous operation.
        //     If the operation is successful, the System.Threading.Tasks.Task`1.Result property
        //     returns an System.Net.WebSockets.HttpListenerWebSocketContext object.
        Task<HttpListenerWebSocketContext> AcceptWebSocketAsync(string subProtocol);

        //
        // Summary:
        //     Returns a System.String that represents the current System.Object.
        //
        // Returns:
        //     A System.String instance that represents the current System.Object.
        string ToString();
    }
}
