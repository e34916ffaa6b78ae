using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_CameraDevice", Namespace = "Ozeki")]
    public class OzConf_CameraDevice : OzConf_BaseCamera
    {
        /// <summary>
        /// An http:// address of an MJPEG stream (IP camera) or a local video device such as /dev/video0.
        /// </summary>
        [DataMember]
        [OzA_Form("CameraURL",
            Label = "Camera URL",
            TabPage = "General",
            GroupBox = "Camera",
            Description = "The MJPEG stream URL of an IP camera (http://host:port/path) or a local video device (/dev/video0).")]
        public string CameraURL { get; set; }

        public OzConf_CameraDevice()
        {
            CameraURL = "/dev/video0";
        }
    }
}
