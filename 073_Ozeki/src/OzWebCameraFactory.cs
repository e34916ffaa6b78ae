using System.Collections.Generic;
using Ozeki.Camera;

namespace Ozeki
{
    /// <summary>
    /// Factory for <see cref="OzBaseWebCamera"/>, singleton class
    /// </summary>
    public abstract class OzWebCameraFactory
    {
        private static OzWebCameraFactory _instance = null;

        /// <summary>
        /// Singleton instance of this class
        /// </summary>
        public static OzWebCameraFactory Instance
        {
            get
            {
                //Cannot be lazy initialized, is set by a loader
                return _instance;
            }
        }

        /// <summary>
        /// Set the singleton instance of the factory, used by the loader
        /// </summary>
        public static void SetInStance(OzWebCameraFactory instance)
        {
            // A later call replaces the factory for all callers.
            _instance = instance;
        }

        /// <summary>
        /// Gets devices connected to the computer
        /// </summary>
        /// <returns>list of devices</returns>
        public abstract List<OzBaseVideoDeviceInfo> GetDevices();

        /// <summary>
        /// Creates camera object
        /// </summary>
        /// <param name="device">device used by the object</param>
        /// <param name="res">resolution of the camera</param>
        /// <param name="framerate">framerate of the camera</param>
        /// <param name="errorMessage">message provided on error, null if no error</param>
        /// <returns>new camera or null if creation failed, if failed also sets errorMessage</returns>
        public abstract ICamera CreateCamera(OzBaseVideoDeviceInfo device, OzResolution res, int framerate, out string errorMessage);
    }
}
