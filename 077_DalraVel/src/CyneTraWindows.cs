/*
 * Platform checks that read Environment.OSVersion directly, independent of CommonOS detection. The
 * Pi check needs the device description helper instance. It then requires the embedded PC
 * category, an Arm or Armhf architecture, and a model name containing "Raspberry Pi".
 */
using System;

namespace DalraVel {
    public static class CyneTraWindows {
        /// <summary>
        /// Only the NT platform counts, so a Win32Windows platform returns false.
        /// </summary>
        public static bool IsRunningOnWindows() {
            return Environment.OSVersion.Platform == PlatformID.Win32NT;
        }
        public static bool IsRunningOnLinux() {
            return Environment.OSVersion.Platform == PlatformID.Unix;
        }
        public static bool IsRunningOnPi() {
            if (OzDeviceDescriptionHelper.Instance == null) {
                return false;
            }
            if (OzDeviceDescriptionHelper.Instance.GetDeviceType() == OzHardwareCategory.EmbeddedPC) {
                if (OzDeviceDescriptionHelper.Instance.CPUArchitecture == CPUPlatform.Arm ||
                    OzDeviceDescriptionHelper.Instance.CPUArchitecture == CPUPlatform.Armhf) {
                    if (OzDeviceDescriptionHelper.Instance.GetModelName().Contains("Raspberry Pi")) {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
