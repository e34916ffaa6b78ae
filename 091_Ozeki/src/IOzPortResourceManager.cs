using System.Net.Sockets;

namespace Ozeki
{
    /// <summary>
    /// This interface represents an object for managing IP port resources.
    /// </summary>
    public interface IOzPortResourceManager
    {
        /// <summary>
        /// Request server port.
        /// </summary>
        /// <param name="owner">The socket owner object.</param>
        /// <param name="protocol">Communication protocol.</param>
        /// <param name="prefered">Preferred server port.</param>
        /// <param name="checkSystemPorts">Should check system ports.</param>
        /// <remarks>Request a server port from the port resource manager. The server side create server socket on this port.</remarks>
        /// <param name="dynamicPort">Is the port a dynamic port?</param>
        /// <returns>Returns the port handler.</returns>
        OzPortHandler RequestServerPort(object owner, ProtocolType protocol, int prefered = -1, bool checkSystemPorts = true, bool dynamicPort = true);

        /// <summary>
        /// Register a port for client use.
        /// </summary>
        /// <param name="owner">The socket owner object.</param>
        /// <param name="transport">Communication protocol.</param>
        /// <param name="port">The official public port</param>
        /// <returns>Returns the port handler.</returns>
        OzPortHandler RegisterClientPort(object? owner, ProtocolType transport, int port);

        /// <summary>
        /// Release port. When port is not needed.
        /// </summary>
        /// <param name="handler">The port handler.</param>
        void ReleasePort(OzPortHandler handler);

        /// <summary>
        /// Try to make a socket reusable.
        /// </summary>
        /// <param name="socket">The socket.</param>
        /// <returns>Returns true, if it was successful, returns false otherwise.</returns>
        bool TryToMakeSocketReusable(Socket socket);
    }
}
