using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.Camera
{
    /// <summary>
    /// Static entry point that picks the platform factory once, when the type is first used.
    /// </summary>
    public static class WebCameraFactory
    {
        static AbstractWebCameraFactory _instance;

        /// <summary>
        /// On an OS that is neither Windows nor Linux, _instance stays null and every method below
        /// returns an empty list or null.
        /// </summary>
        static WebCameraFactory()
        {
            if (CommonOS.Os == OsType.Win)
            {
                _instance = new WebCameraFactoryWindows();
            }
            if (CommonOS.Os == OsType.Linux)
            {
                _instance = new WebCameraFactoryLinux();
            }
        }

        /// <summary>
        /// Retrieves the list of the available WebCamera devices.
        /// </summary>
        /// <returns>List of VideoDeviceInfo objects</returns>
        public static List<VideoDeviceInfo> GetDevices()
        {
            // Without a platform factory the result is an empty list, never null.
            if (_instance == null)
            {
                return new List<VideoDeviceInfo>();
            }
            else
            {
                return _instance.GetDevices();
            }
        }

        /// <summary>
        /// Creates IWebCamera objects.
        /// </summary>
        /// <param name="info">VideoDeviceInfo sets up the camera.</param>
        /// <param name="resolution">OzResolution sets the resolution of the video stream.</param>
        /// <param name="desiredFrameRate">int sets the desired framerate of the video stream.</param>
        /// <returns>IWebCamera object</returns>
        public static IWebCamera GetDevice(VideoDeviceInfo info, OzResolution resolution, int desiredFrameRate)
        {
            // Returns null on an unsupported OS, so callers must check before use.
            if (_instance == null)
            {
                return null;
            }
            else
            {
                return _instance.GetDevice(info, resolution, desiredFrameRate);
            }
        }

        /// <summary>
        /// Creates a default IWebCamera object.
        /// </summary>
        /// <returns>Default IWebCamera object</returns>
        public static IWebCamera GetDefaultDevice()
        {
            if (_instance == null)
            {
                return null;
            }
            else
            {
                return _instance.GetDefaultDevice();
            }
        }

        /// <summary>
        /// Retrieves the default devices information.
        /// </summary>
        /// <returns>Default VideoDeviceInfo object</returns>
        public static VideoDeviceInfo GetDefaultDeviceInfo()
        {
            if (_instance != null)
            {
                return _instance.GetDefaultDeviceInfo();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Retrieves an IWebCamera object.
        /// </summary>
        /// <param name="info">VideoDeviceInfo sets up the parameters of the device</param>
        /// <returns>IWebCamera object.</returns>
        public static IWebCamera GetDevice(VideoDeviceInfo info)
        {
            if (_instance == null)
            {
                return null;
            }
            else
            {
                return _instance.GetDevice(info);
            }
        }
    }
}
