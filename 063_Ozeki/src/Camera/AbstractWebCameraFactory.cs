using System;
using System.Collections.Generic;
using Ozeki.Media;
using System.Collections.Concurrent;


namespace Ozeki.Camera
{
    /// <summary>
    /// Abstract webcamera factory class.
    /// </summary>
    internal abstract class AbstractWebCameraFactory : IDisposable
    {
        /// <summary>
        /// Active cameras.
        /// </summary>
        private ConcurrentDictionary<string, IWebCamera> CreatedDevices;

        protected AbstractWebCameraFactory()
        {
            CreatedDevices = new ConcurrentDictionary<string, IWebCamera>();
        }

        /// <summary>
        /// Create new webcamera camera based on VideoDeviceInfo object.
        /// </summary>
        public IWebCamera GetDevice(VideoDeviceInfo info, OzResolution resolution, int desiredFrameRate)
        {
            InternalVideoDeviceInfo infoEx = info.AsInternalVideoDeviceInfo();

            IWebCamera webCamera;
            // Devices are cached by moniker: a cached device is returned with the new resolution
            // and frame rate, so a null resolution or zero rate overwrites it too.
            if (CreatedDevices.TryGetValue(infoEx.MonikerString, out webCamera))
            {
                webCamera.Resolution = resolution;
                webCamera.DesiredFrameRate = desiredFrameRate;
                return webCamera;
            }
            
            // Create new
            webCamera = CreateCamera(info, resolution, desiredFrameRate);

            // If another thread added the same moniker first, that cached instance stays, and the
            // newly made one is returned without being tracked.
            if (CreatedDevices.TryAdd(infoEx.MonikerString, webCamera))
            {
                webCamera.Disposed += WebCamera_Disposed;
            }

            return webCamera;
        }

        /// <summary>
        /// Drops a disposed camera from the cache so the next request creates a fresh device.
        /// </summary>
        private void WebCamera_Disposed(object sender, EventArgs e)
        {
            IWebCamera webCamera = sender as IWebCamera;
            if (webCamera == null)
            {
                return;
            }

            // remove event
            webCamera.Disposed -= WebCamera_Disposed;

            // remove camera
            CreatedDevices.TryRemove(webCamera.Moniker, out webCamera);
        }

        /// <summary>
        /// Returns the first available device.
        /// </summary>
        public IWebCamera GetDefaultDevice()
        {
            List<VideoDeviceInfo> list = GetDevices();
            if ((list != null) && list.Count > 0)
            {
                return GetDevice(list[0]);
            }

            return null;
        }

        /// <summary>
        /// Get the first available device as a VideoDeviceInfo.
        /// </summary>
        public VideoDeviceInfo GetDefaultDeviceInfo()
        {
            List<VideoDeviceInfo> list = GetDevices();
            if ((list != null) && list.Count > 0)
            {
                return list[0];
            }

            return null;
        }

        /// <summary>
        /// Create new web camera based on VideoDeviceInfo object.
        /// </summary>
        public IWebCamera GetDevice(VideoDeviceInfo info)
        {
            // Null resolution and zero frame rate are passed on, and also overwrite those of a
            // cached device.
            return GetDevice(info, null, 0);
        }

        #region Abstract interface to implement
        /// <summary>
        /// Get devices
        /// </summary>
        public abstract List<VideoDeviceInfo> GetDevices();

        /// <summary>
        /// Create camera by info.
        /// </summary>
        protected abstract IWebCamera CreateCamera(VideoDeviceInfo info, OzResolution res, int framerate);

        #endregion

        #region IDisposable Members
        public virtual void Dispose()
        {
        }
        #endregion
    }
}
