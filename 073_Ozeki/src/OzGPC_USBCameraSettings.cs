/*
 * Edits a USB camera's settings in a three-row table: device, resolution and frame rate. Choosing
 * a device rebuilds the resolution options from its capabilities, limited to widths of 240 to 1280
 * and heights of 240 to 960. Choosing a resolution lowers the frame-rate maximum to that
 * resolution's MaxFrameRate. SetValue loads an OzVideoDeviceSettings into the three controls,
 * TryParse returns a new settings object when they differ from the given one, and SetValueOfObject
 * writes them straight into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Camera;
using Ozeki.Common;
using Ozeki.OS;
using Ozeki.VoIP;

namespace Ozeki
{    
    public class OzGPC_USBCameraSettings : OzGPC_Table, IOzInputCollection, IName, IInput
    {
        private OzGPC_USBCameraComboBox _cameraCombo;
        private OzGPC_CameraResolutionComboBox _resolutionCombo;
        private OzGPC_NumberPickerInt _frameRatePicker;

        public string Name { get; set; }

        public OzGPC_USBCameraSettings():this(true)
        {
        }

        /// <summary>
        /// With framerateCanChange false, the picker is disabled and set to 20. The later
        /// capability update can still lower that value, so a first resolution with MaxFrameRate 15
        /// turns 20 into 15.
        /// </summary>
        public OzGPC_USBCameraSettings(bool framerateCanChange = true)
        {
            _cameraCombo = new OzGPC_USBCameraComboBox("ConfigOzVideoSettingsCamera");
            _resolutionCombo = new OzGPC_CameraResolutionComboBox("ConfigOzVideoSettingsResolution");
            // The picker allows 1 to 30 and starts at 5; the upper bound is lowered later to the
            // chosen resolution's MaxFrameRate.
            _frameRatePicker = new OzGPC_NumberPickerInt("ConfigOzVideoSettingsFrameRate", 5, 1, 30);
            if (!framerateCanChange)
            {
                _frameRatePicker.Enabled = false;
                _frameRatePicker.Value = 20;
            }
            _frameRatePicker.CSS.Box.Width = "100px";
            _frameRatePicker.CSSUpdate();

            OzGPC_Label producerCameraLabel = new OzGPC_Label("Device:")
            {
                CSS = {Text = {FontWeight = OzFontWeight.Bold}}
            };
            producerCameraLabel.CSSUpdate();


            OzGPC_Label resolutionLabel = new OzGPC_Label("Resolution:")
            {
                CSS = { Text = { FontWeight = OzFontWeight.Bold } }
            };
            resolutionLabel.CSSUpdate();


            OzGPC_Label frameRateLabel = new OzGPC_Label("Framerate:")
            {
                CSS = { Text = { FontWeight = OzFontWeight.Bold } }
            };
            frameRateLabel.CSSUpdate();

            AddItem_LabeledGPC(producerCameraLabel, _cameraCombo);
            AddRow();
            AddItem_LabeledGPC(resolutionLabel, _resolutionCombo);
            AddRow();
            AddItem_LabeledGPC(frameRateLabel, _frameRatePicker);
            AddRow();

            _cameraCombo.OnInputValueChanged += _cameraCombo_OnInputValueChanged;
            _resolutionCombo.OnInputValueChanged += _resolutionCombo_OnInputValueChanged;

            // The initial capabilities are loaded without calling Refresh on the controls.
            if (_cameraCombo.Value != null)
            {
                UpdateCapabilityOptions(_cameraCombo.Value.Capabilities, false);
            }


        }

        /// <summary>
        /// Caps the frame rate at the new resolution's maximum. For example, with a value of 25 and
        /// a maximum of 15 the value becomes 15, while a value of 10 is kept.
        /// </summary>
        private void _resolutionCombo_OnInputValueChanged(object sender, EventArgs e)
        {
            OzBaseVideoCapability value = _resolutionCombo.Value;
            if (value == null)
            {
                return;
            }

            _frameRatePicker.MaxValue = value.MaxFrameRate;

            if (_frameRatePicker.Value >= value.MaxFrameRate)
            {
                _frameRatePicker.Value = value.MaxFrameRate;
            }
            _frameRatePicker.Refresh();
        }
        
        /// <summary>
        /// A device change rebuilds the resolution options and refreshes both dependent controls.
        /// </summary>
        private void _cameraCombo_OnInputValueChanged(object sender, EventArgs e)
        {
            OzBaseVideoDeviceInfo value = _cameraCombo.Value;
            if (value == null)
            {
                return;
            }
            UpdateCapabilityOptions(value.Capabilities, true);
        }

        
        /// <summary>
        /// A null list leaves everything unchanged. The previous resolution is kept if the
        /// unfiltered list contains it; otherwise the first filtered option is chosen. If there are
        /// no filtered options, the method returns before the frame-rate bounds are touched.
        /// </summary>
        private void UpdateCapabilityOptions(List<OzBaseVideoCapability> capabilityList, bool refresh)
        {
            if (capabilityList == null)
            {
                return;
            }

            OzBaseVideoCapability prevSelection = _resolutionCombo.Value;

            List<OzBaseVideoCapability> limitedCapabilities = limitVideoCapabilities(capabilityList);

            _resolutionCombo.ReInitOptions(limitedCapabilities);

            if (prevSelection != null && capabilityList.Contains(prevSelection))
            {
                _resolutionCombo.Value = prevSelection;
            }
            else if (limitedCapabilities.Count > 0)
            {
                _resolutionCombo.Value = limitedCapabilities[0];
            }
            else
            {
                return;
            }

            // This falls back to the first filtered option when the combo still reports no value
            // after the assignment.
            if (_resolutionCombo.Value == null)
            {
                _resolutionCombo.Value = limitedCapabilities[0];
            }

            _frameRatePicker.MaxValue = _resolutionCombo.Value.MaxFrameRate;
            _frameRatePicker.MinValue = 1;
            // Each rebuild keeps the current frame rate, lowered to the resolution's maximum when needed.
            if (_frameRatePicker.Value > _resolutionCombo.Value.MaxFrameRate)
            {
                _frameRatePicker.Value = _resolutionCombo.Value.MaxFrameRate;
            }

            // Refresh is true for user-driven device changes and false during construction.
            if (refresh)
            {
                _resolutionCombo.Refresh();
                _frameRatePicker.Refresh();
            }
        }
        
        /// <summary>
        /// Ignores non-settings objects, a missing CameraInfo and a frame rate of 0. Otherwise it
        /// rebuilds the resolution options for that camera, sets all three values and refreshes
        /// them. It does not clamp the frame rate to the resolution's maximum.
        /// </summary>
        public void SetValue(object item, OzPropertyTreeItem ex)
        {
            OzVideoDeviceSettings settings = item as OzVideoDeviceSettings;

            if (settings == null || settings.CameraInfo == null || settings.FrameRate == 0)
            {
                return;
            }

            _cameraCombo.SetValue(settings.CameraInfo);
            
            List<OzBaseVideoCapability> limitedCapabilities = limitVideoCapabilities(settings.CameraInfo.Capabilities);

            _resolutionCombo.ReInitOptions(limitedCapabilities);
            
            _resolutionCombo.SetValue(settings.CameraResolution);
            _frameRatePicker.SetValue(settings.FrameRate);
            
            _cameraCombo.Refresh();
            _resolutionCombo.Refresh();
            _frameRatePicker.Refresh();
        }

        /// <summary>
        /// ToList copies the list, so RemoveAll does not change the caller's list. The bounds are
        /// inclusive: 640x480 stays, 1920x1080 is removed (too wide), and 320x200 is removed
        /// (height under 240).
        /// </summary>
        private List<OzBaseVideoCapability> limitVideoCapabilities(List<OzBaseVideoCapability> list)
        {
            List<OzBaseVideoCapability> limitedCapabilities = list.ToList();
            //for some reason, giant and very small resolutions are giving problems:
            limitedCapabilities.RemoveAll(x =>
                x.Resolution.Width > 1280 || x.Resolution.Height > 960 || x.Resolution.Width < 240 || x.Resolution.Height < 240);
            return limitedCapabilities;
        }


        /// <summary>
        /// Always returns true. If obj is not an OzVideoDeviceSettings, it is passed through
        /// unchanged. If any of the three values differs, a new settings object is returned and the
        /// original is left untouched.
        /// </summary>
        public bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection,
            out object to, List<OzInvalidValue> invalidValues)
        {
            to = obj;
            OzVideoDeviceSettings settings = obj as OzVideoDeviceSettings;
            if (settings != null)
            {

                if (settings.CameraResolution != _resolutionCombo.Value || settings.FrameRate != _frameRatePicker.Value || settings.CameraInfo != _cameraCombo.Value)
                {
                    OzVideoDeviceSettings newSettings = new OzVideoDeviceSettings();

                    newSettings.CameraResolution = _resolutionCombo.Value;
                    newSettings.FrameRate = _frameRatePicker.Value;
                    newSettings.CameraInfo = _cameraCombo.Value;

                    to = newSettings;
                }
            }


            return true;
        }
        
        
        public void SetValue(object value)
        {
        }


        public bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
           to = "";
            return false;
        }

        /// <summary>
        /// The combo handlers are removed before the combos are disposed, so a late value change
        /// does not reach a disposed control.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                if (IsDisposed) { return; }

                if (_cameraCombo != null)
                {
                    _cameraCombo.OnInputValueChanged -= _cameraCombo_OnInputValueChanged;
                    _cameraCombo.Dispose();
                    _cameraCombo = null;
                }
                
                if (_resolutionCombo != null)
                {
                    _resolutionCombo.OnInputValueChanged -= _resolutionCombo_OnInputValueChanged;
                    _resolutionCombo.Dispose();
                    _resolutionCombo = null;
                }
                
                base.Dispose();
            }
        }

        /// <summary>
        /// Unlike TryParse, this writes the current control values straight into the given settings
        /// object. Anything that is not an OzVideoDeviceSettings is ignored.
        /// </summary>
        public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
        {
            OzVideoDeviceSettings settings = obj as OzVideoDeviceSettings;
            if (settings != null)
            {
                settings.CameraResolution = _resolutionCombo.Value;
                settings.FrameRate = _frameRatePicker.Value;
                settings.CameraInfo = _cameraCombo.Value;
            }
        }
    }
    
}
