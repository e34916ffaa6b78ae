using Ozeki.Camera;
using System;

namespace Ozeki.Media
{
    /// <summary>
    /// Provides data about discovered ICamera object found by <see cref="DiscoverCameras"/>
    /// </summary>
    public class DiscoveredDeviceArgs : EventArgs
    {
        /// <summary>
        /// The ICamera that has been found by <see cref="DiscoverCameras"/>
        /// </summary>
        public ICamera Camera { get; private set; }


        /// <summary>
        /// Creates an instance of DiscoveredDeviceArgs with the discovered camera
        /// </summary>
        /// <param name="camera"></param>
        public DiscoveredDeviceArgs(ICamera camera)
        {
            // The camera is set only here. The private setter keeps it read-only for handlers.
            this.Camera = camera;
        }
    }
}
