/*
 * Configures a USB camera connection on top of the base camera settings. The chosen device,
 * resolution and frame rate are held in an OzVideoDeviceSettings. Changes inside that object are
 * forwarded as property changes of this config, and DeviceName exposes the device for lists.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzUSBCamera_Config", Namespace = "Ozeki")]
    [OzA_FormHeader(ButtonType = OzButtonSet.Ok, DisplayStyle = OzFormStyle.FullForm, DescriptionLabel = "")]
    [KnownType("GetKnownTypes")]
    public class OzUSBCamera_Config : OzConf_BaseCamera
    {
        private static Type[] _knownTypes;

        private OzVideoDeviceSettings _settings;

        /// <summary>
        /// Runs once per type: derived types of this config are found by reflection and cached for
        /// GetKnownTypes. The KnownType attribute names that method, so the serializer accepts
        /// subclasses.
        /// </summary>
        static OzUSBCamera_Config()
        {
            _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzUSBCamera_Config));
        }

        [OzA_DoNotObfuscate]
        private static Type[] GetKnownTypes()
        {
            return _knownTypes;
        }

        public OzUSBCamera_Config()
        {
            //INIT CONSTRUCTOR values:       
            Settings = new OzVideoDeviceSettings();
            WireUpEvents();
        }

        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Device",
            Type = typeof(OzGPC_USBCameraSettings),
            Name="OzVideoSettings",
            TabPage = "General",
            GroupBox = "Camera settings",
            Order = 10,
            Description = "Please select and configure your USB Camera.",
            Popup = "")]
        public virtual OzVideoDeviceSettings Settings
        {
            get { return _settings; }
            // The value must not be null, because the new object is subscribed to directly. The
            // old object's handler is removed first, so it no longer raises changes here.
            set
            {
                if (_settings != null)
                    _settings.OnSettingsChanged -= Settings_OnSettingsChanged;
                _settings = value;
                _settings.OnSettingsChanged += Settings_OnSettingsChanged;

                CallOnPropertyChanged(nameof(Settings));
            }
        }

        [OzA_List("Device name")]
        public string DeviceName
        {
            get
            {
                // Returns an empty string instead of throwing when no settings or camera are
                // chosen.
                if (Settings == null || Settings.CameraInfo == null)
                    return "";

                return Settings.CameraInfo.ToString();
            }
        }

        private void WireUpEvents()
        {
            Settings.OnSettingsChanged += Settings_OnSettingsChanged;
        }

        /// <summary>
        /// Forwards the inner property name, such as Device, Resolution or FrameRate, as a change
        /// of this config.
        /// </summary>
        void Settings_OnSettingsChanged(object sender, OzPropertyChangedArgs e)
        {
            CallOnPropertyChanged(e.Property);
        }

        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            WireUpEvents();
        }

        protected override void SafeDispose()
        {
            Settings.OnSettingsChanged -= Settings_OnSettingsChanged;
        }
    }
}
