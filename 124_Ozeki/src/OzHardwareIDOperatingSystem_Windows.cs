using Ozeki;
using System.Management;
namespace Ozeki
{
    public class OzHardwareIDOperatingSystem_Windows : OzHardwareIDOperatingSystemBase
    {
        /// <summary>
        /// Returns the system install date as reported by WMI.
        /// </summary>
        public override string GetInstallDate()
        {
            // WMI gives this as a CIM datetime string, not a parsed date. It is null on failure.
            return (string)OzWindowsIdentifier.Identifier("Win32_OperatingSystem", "InstallDate");
        }

        /// <summary>
        /// Returns the serial number of the operating system. 
        /// </summary>
        public override string GetSerialNumber()
        {
            return (string)OzWindowsIdentifier.Identifier("Win32_OperatingSystem", "SerialNumber");
        }

        /// <summary>
        /// The OS serial number doubles as this component's hardware ID.
        /// </summary>
        public override string GetHardwareIDString()
        {
            return GetSerialNumber();
        }
    }
}
