/*
 * Holds identifying details and capability flags for a camera; the values can be replaced only
 * from inside this assembly, through SetDeviceInfo and SetDeviceCapabilities.
 */
namespace Ozeki.Camera
{
    public class IPCameraDeviceInfo
    {
        public string Model { get; private set; }
        public string Manufacturer { get; private set; }
        public string SerialNumber { get; private set; }
        public string Firmware { get; private set; }
        public string HardwareId { get; private set; }

        public string[] OnvifVersions { get; private set; }
        public bool IsFirmwareUpgradeSupported { get; private set; }
        public bool IsSystemBackupSupported { get; private set; }

        /// <summary>
        /// Sets all five text fields to "Unknown" and OnvifVersions to a single empty string, so
        /// readers get non-null values before either setter runs.
        /// </summary>
        internal IPCameraDeviceInfo()
            : this("Unknown", "Unknown", "Unknown", "Unknown", "Unknown")
        {
            OnvifVersions = new string[] { string.Empty };
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one leaves OnvifVersions null and both
        /// capability flags false.
        /// </summary>
        internal IPCameraDeviceInfo(string model, string manufacturer, string serialNumber, string firmware, string hardwareId)
        {
            Model = model;
            Manufacturer = manufacturer;
            SerialNumber = serialNumber;
            Firmware = firmware;
            HardwareId = hardwareId;
        }

        /// <summary>
        /// Replaces all five text fields together; capability values are untouched.
        /// </summary>
        internal void SetDeviceInfo(string model, string manufacturer, string serialNumber, string firmware, string hardwareId)
        {
            Model = model;
            Manufacturer = manufacturer;
            SerialNumber = serialNumber;
            Firmware = firmware;
            HardwareId = hardwareId;
        }

        internal void SetDeviceCapabilities(DeviceCapabilities deviceCapabilities)
        {
            // Stores the same array reference as SupportedOnvifVersions, not a copy, so later
            // changes to that array also show here.
            OnvifVersions = deviceCapabilities.SupportedOnvifVersions;
            IsFirmwareUpgradeSupported = deviceCapabilities.IsFirmwareUpgradeSupported;
            IsSystemBackupSupported = deviceCapabilities.IsSystemBackupSupported;
        }
    }
}
