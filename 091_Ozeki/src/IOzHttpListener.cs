using System.Net;

namespace Ozeki
{
    /// <summary>
    /// HTTP listener interface
    /// </summary>
    public interface IOzHttpListener
    {
        /// <summary>
        /// The URI prefixes handled by the listener.
        /// </summary>
        IOzHttpListenerPrefixCollection Prefixes { get; }

        /// <summary>
        /// Is the listener running.
        /// </summary>
        bool IsListening { get; }

        /// <summary>
        /// Close the server.
        /// </summary>
        void Close();

        /// <summary>
        /// Start the server.
        /// </summary>
        void Start();

        /// <summary>
        /// Stop the server.
        /// </summary>
        void Stop();

        /// <summary>
        /// Begin getting context.
        /// </summary>
        void BeginGettingContext();

        /// <summary>
        /// Get authentication schemes.
        /// </summary>
        AuthenticationSchemes AuthenticationSchemes { get; set; }

        /// <summary>
        /// Notification about context available.
        /// </summary>
        event EventHandler<OzHttpListenerArgs> OnContextAvailable;
    }
}
