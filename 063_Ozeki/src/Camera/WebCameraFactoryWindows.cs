/*
 * Windows camera factory: it asks VideoCaptureDevice for the device list on every call and builds
 * WebCamera objects through the internal constructor.
 */
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.Camera
{
    class WebCameraFactoryWindows : AbstractWebCameraFactory
    {
        public WebCameraFactoryWindows()
        {
            
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Queried fresh on each call, with no cached list as on Linux.
        /// </summary>
        public override List<VideoDeviceInfo> GetDevices()
        {
            return VideoCaptureDevice.GetDevices();
        }

        protected override IWebCamera CreateCamera(VideoDeviceInfo info, OzResolution res, int framerate)
        {
            return new WebCamera(info, res, framerate);
        }
    }
}
