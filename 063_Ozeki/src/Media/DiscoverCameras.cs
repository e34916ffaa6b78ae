using Ozeki.Camera;
using System;
using System.Threading.Tasks;

namespace Ozeki.Media
{
    /// <summary>
    /// Provides data about discovered ICamera object found by <see cref="DiscoverCameras"/>
    /// </summary>
    public class DetectedCameraArgs : EventArgs
    {
        /// <summary>
        /// The discovered ICamera
        /// </summary>
        public ICamera Camera { get; private set; }


        public DetectedCameraArgs(ICamera camera)
        {
            // The camera is set only here. The private setter keeps it read-only for handlers.
            this.Camera = camera;
        }
    }

    /// <summary>
    /// Discovers possible cameras from devices
    /// </summary>
    public class DiscoverCameras
    {
        /// <summary>
        /// Thread for discovering cameras.
        /// </summary>
        private Task _usbDiscover;

        /// <summary>
        /// Event for discovered devices.
        /// </summary>
        public event EventHandler<DiscoveredDeviceArgs> Discovered;


        /// <summary>
        /// Discovers all kind of devices
        /// </summary>
        public virtual void Discover()
        {
            // IP discovery runs on the caller's thread before webcam discovery. Webcam discovery
            // only starts a background task and returns at once.
            DiscoverIPCameras();
            DiscoverWebCameras();
        }

        /// <summary>
        /// Discovers USB devices
        /// </summary>
        private void UsbDiscover()
        {
            VideoDeviceInfo[] devices = WebCameraFactory.GetDevices();
            foreach (VideoDeviceInfo device in devices)
            {
                IWebCamera camera = WebCameraFactory.GetDevice(device);
                // Devices that report ID -1 are skipped and never raise Discovered.
                if (camera.DeviceID == -1)
                {
                    continue;
                }

                // Discovered is raised on the background task's thread. Handlers that touch UI
                // have to marshal back to it themselves.
                OnDiscovered(camera);
            }
        }

        /// <summary>
        /// Discovers USB web cameras..
        /// </summary>
        public void DiscoverWebCameras()
        {
            if (_usbDiscover != null)
            {
                // A call made while the previous scan is unfinished is ignored, so repeated calls
                // do not start overlapping scans.
                if (!_usbDiscover.IsCompleted || _usbDiscover.Status == TaskStatus.Running ||
                    _usbDiscover.Status == TaskStatus.WaitingToRun)
                {
                    return;
                }
                // Only a finished task reaches this point, so disposing it here does not interrupt
                // a scan.
                _usbDiscover.Dispose();
            }

            _usbDiscover = Task.Factory.StartNew(UsbDiscover);
        }

        /// <summary>
        /// Discovers IP cameras.
        /// </summary>
        public virtual void DiscoverIPCameras()
        {
        }


        /// <summary>
        /// Is called when an ICamera is found, this raises the Discovered event.
        /// </summary>
        /// <param name="camera">The device that is discovered</param>
        private void OnDiscovered(ICamera camera)
        {
            // The delegate is copied to a local, so a handler removed between the null check and
            // the call cannot cause a NullReferenceException.
            EventHandler<DiscoveredDeviceArgs> handler = Discovered;
            if (handler != null)
            {
                handler(this, new DiscoveredDeviceArgs(camera));
            }//end if
        }//end method

        /// <summary>
        /// Stops discovering cameras.
        /// </summary>
        public virtual void Dispose()
        {

        }
    }
}
