/*
 * Uses the volume serial number of logical disk C: as the hardware ID, or "Not supported." when no
 * match is found.
 */
using System.Management;

namespace Ozeki
{
    public class OzHardwareIDVolumeSerialNumber_Windows : OzHardwareIDVolumeSerialNumberBase
    {
        public override string GetHardwareIDString()
        {
            return OzWindowsIdentifier.VolumeIdentifier("Win32_LogicalDisk", "VolumeSerialNumber", "C:");
        }
    }
}
