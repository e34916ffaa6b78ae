using System;
using System.Collections.Concurrent;

namespace Ozeki
{
    /// <summary>
    /// Network camera with connection credentials, capture state and life-cycle control.
    /// </summary>
    public interface IOzBaseCamera
    {
        /// <summary>
        /// Gets the host.
        /// </summary>
        /// <value>The host.</value>
        string Host { get; }

        /// <summary>
        /// Gets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        string UserName { get; }

        /// <summary>
        /// Gets the password.
        /// </summary>
        /// <value>The password.</value>
        string Password { get; }

        /// <summary>
        /// Gets a value indicating whether capturing or not.
        /// </summary>
        /// <value><c>true</c> if capturing; otherwise, <c>false</c>.</value>
        bool Capturing { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="OzBaseCamera"/> is initialized.
        /// </summary>
        /// <value><c>true</c> if initialized; otherwise, <c>false</c>.</value>
        bool Initialized { get; }

        /// <summary>
        /// Gets the state code.
        /// </summary>
        int StateCode { get; }

        /// <summary>
        /// Occurs when [state changed].
        /// </summary>
        event EventHandler StateChanged;

        /// <summary>
        /// Occurs when [disposed].
        /// </summary>
        event EventHandler<EventArgs> Disposed;

        /// <summary>
        /// Starts this instance.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops this instance.
        /// </summary>
        void Stop();

        /// <summary>
        /// Connects this instance.
        /// </summary>
        void Connect();

        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Releases all resources used by this <see cref="OzBaseCamera"/> instance.
        /// </summary>
        void Dispose();
    }
}
