using System.Runtime.Serialization;
using Ozeki.Camera;

namespace Ozeki
{
    /// <summary>
    /// A camera device connection: an IP camera serving MJPEG over HTTP or a local video device.
    /// The Camera Recorder records these.
    /// </summary>
    [OzA_NiceTypeName("Camera device", ShortName = "Camera")]
    [OzA_Icon("Camera_TypeIcon.svg")]
    [OzA_Description("Connect to an IP camera's MJPEG stream or to a local video device.")]
    [DataContract(Name = "OzC_CameraDevice", Namespace = "Ozeki")]
    public class OzC_CameraDevice : OzC_Camera
    {
        public new OzConf_CameraDevice Config
        {
            get { return base.Config as OzConf_CameraDevice; }
            set { base.Config = value; }
        }

        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_CameraDevice();
        }

        protected override ICamera CreateCamera()
        {
            var url = Config.CameraURL ?? string.Empty;
            if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                return new MJPEGIPCamera(url);
            }
            return new LocalVideoDevice(url);
        }

        protected override void PerformConnect()
        {
            CreateCameraDevice(true);
            base.PerformConnect();
            Camera?.Start();
        }

        /// <summary>
        /// A message routed to the camera is passed to the ones watching it (e.g. a manual
        /// recording job's start and stop texts).
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            CallOnMessageReceived(task.Message.Text);
            return OzProcResult.Success;
        }

        public override void DisposeCamera()
        {
            _camera?.Dispose();
            _camera = null;
        }
    }
}
