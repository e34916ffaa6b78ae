/*
 * Read-only record of what a device reports it supports: a list of ONVIF version strings and two
 * feature flags.
 */
namespace Ozeki.Camera
{
    internal class DeviceCapabilities
    {
        public string[] SupportedOnvifVersions { get; private set; }
        public bool IsFirmwareUpgradeSupported { get; private set; }
        public bool IsSystemBackupSupported { get; private set; }

        /// <summary>
        /// Default state is an empty version array and both features off, so callers get an empty
        /// array rather than null.
        /// </summary>
        internal DeviceCapabilities()
        {
            SupportedOnvifVersions = new string[] { };
            IsFirmwareUpgradeSupported = false;
            IsSystemBackupSupported = false;
        }

        /// <summary>
        /// Stores the array reference as given; passing null leaves SupportedOnvifVersions null.
        /// </summary>
        internal DeviceCapabilities(string[] supportedVersions, bool isFirmwareUpgradeSupported, bool isSystemBackupSupported)
        {
            SupportedOnvifVersions = supportedVersions;
            IsFirmwareUpgradeSupported = isFirmwareUpgradeSupported;
            IsSystemBackupSupported = isSystemBackupSupported;
        }
    }
}
