using System;

namespace Ozeki.Camera
{
    /// <summary>
    /// This class contains information about error are informed.
    /// </summary>
    public class CameraErrorEventArgs : EventArgs
    {
        /// <summary>
        /// This constructor a new instance of the CameraErrorEventArgs.
        /// </summary>
        internal CameraErrorEventArgs(IPCameraError error, string details = null)
        {
            // Details is optional and stays null when it is not given.
            Error = error;
            Details = details;
        }

        /// <summary>
        /// Gets the error.
        /// </summary>
        public IPCameraError Error { get; private set; }

        /// <summary>
        /// Gets the error details.
        /// </summary>
        public string Details { get; private set; }
    }
}
