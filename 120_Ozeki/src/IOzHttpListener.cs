using System;
using System.Net;

namespace Ozeki
{
    /// <summary>
    /// OzHttpListener Http Listener
    /// </summary>
    public interface IOzHttpListener
    {
        /// <summary>
        /// Gets a value indicating whether this OzHttpListener has been started.
        /// </summary>
        bool IsListening { get; }

        /// <summary>
        /// Gets or sets the scheme used to authenticate clients.
        /// </summary>
        AuthenticationSchemes AuthenticationSchemes { get; set; }

        /// <summary>
        /// Gets the Uniform Resource Identifier (URI) prefixes handled by this OzHttpListener.<br />
        /// https://docs.microsoft.com/en-us/dotnet/api/system.net.httplistener
        /// </summary>
        IOzHttpListenerPrefixCollection Prefixes { get; }

        /// <summary>
        /// Aborts this OzHttpListener without waiting for the server to process remaining requests.
        /// </summary>
        void Close();

        /// <summary>
        /// Allows this instance to receive incoming requests.
        /// </summary>
        void Start();

        /// <summary>
        /// Causes this instance to stop receiving incoming requests.
        /// </summary>
        void Stop();

        /// <summary>
        /// Provides the getter for the Asynchronously, client requests.
        /// </summary>
        void BeginGettingContext();

        /// <summary>
        /// Fires when the HttpListener recieved a request, and invokes the callback.<br />
        /// The parameters are the sender and <see cref="OzHttpListenerArgs"/>.
        /// </summary>
        event EventHandler<OzHttpListenerArgs> OnContextAvailable;
    }
}
