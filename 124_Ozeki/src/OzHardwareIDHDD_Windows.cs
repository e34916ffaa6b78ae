/*
 * Uses the serial number of the first physical medium WMI returns as the disk hardware ID.
 */
using Ozeki;

namespace Ozeki
{
    public class OzHardwareIDHDD_Windows : OzHardwareIDHDDBase
    {
        public override string GetHardwareIDString()
        {
            return (string)OzWindowsIdentifier.Identifier("Win32_PhysicalMedia", "SerialNumber");
        }

    }
}
