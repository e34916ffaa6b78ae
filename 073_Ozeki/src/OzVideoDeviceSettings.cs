/*
 * Holds a video device choice, its capability and a frame rate. It raises OnSettingsChanged with
 * Device, Resolution or FrameRate whenever one of them actually changes. It can fill itself with
 * the first detected camera and check whether the chosen camera is still among the reported
 * devices.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzVideoDeviceSettings", Namespace = "Ozeki")]
    public class OzVideoDeviceSettings
    {
        private OzBaseVideoDeviceInfo _cameraInfo;
        private OzBaseVideoCapability _cameraResolution;
        private int _frameRate;
        private string _guid;
        public event EventHandler<OzPropertyChangedArgs> OnSettingsChanged;

        public OzVideoDeviceSettings()
        {
        }

        /// <summary>
        /// Not called by the constructor. With no camera found, CameraInfo becomes null and the
        /// other values stay as they were. Otherwise the camera must report at least one
        /// capability, since index 0 is read directly, and the frame rate is set to 5.
        /// </summary>
        public void CreateDefaultSettings()
        {
            CameraInfo = OzWebCameraFactory.Instance.GetDevices().FirstOrDefault();
            if (CameraInfo != null) //if there is a webcamera 
            {
                CameraResolution = CameraInfo.Capabilities[0];
                FrameRate = 5;
            }
        }

        private void CallOnsettingsChanged(string propertyName)
        {
            OnSettingsChanged.Raise(this, new OzPropertyChangedArgs(propertyName));
        }

        public string GUID
        {
            get { return _guid; }
            private set { _guid = value; }
        }
        [DataMember]
        public OzBaseVideoDeviceInfo CameraInfo
        {
            get { return _cameraInfo; }
            set
            {
                // The skip applies only when a camera is already set; from null, any assignment,
                // even null again, raises Device.
                if (_cameraInfo != null && _cameraInfo.Equals(value))
                    return;

                _cameraInfo = value;
                CallOnsettingsChanged("Device");
            }
        }
        [DataMember]
        public OzBaseVideoCapability CameraResolution
        {
            get { return _cameraResolution; }
            set
            {
                if (_cameraResolution != null && _cameraResolution.Equals(value))
                    return;

                _cameraResolution = value;
                CallOnsettingsChanged("Resolution");
            }
        }
        [DataMember]
        public int FrameRate
        {
            get { return _frameRate; }
            set
            {
                if (_frameRate == value)
                    return;

                _frameRate = value;
                CallOnsettingsChanged("FrameRate");
            }
        }

        public override string ToString()
        {
            // Camera and resolution must both be set, since ToString is called on each field
            // directly.
            return _cameraInfo.ToString() + ": " + _cameraResolution.ToString() + ", " + _frameRate.ToString() +"fps";
        }
        
        public bool IsPluggedIn()
        {
            // An unset camera or an empty moniker string counts as unplugged, without querying the
            // factory.
            if (CameraInfo == null || string.IsNullOrEmpty(CameraInfo.MonikerString))
                return false;

            foreach (var device in OzWebCameraFactory.Instance.GetDevices())
            {
                if (device.Equals(CameraInfo))
                    return true;
            }
            return false;
        }
    }
}
