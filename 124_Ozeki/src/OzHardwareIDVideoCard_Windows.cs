/*
 * Uses the Plug and Play device ID of the first video controller WMI returns as the hardware ID.
 */
using System.Management;

namespace Ozeki
{
    public class OzHardwareIDVideoCard_Windows : OzHardwareIDVideoCardBase
    {
        public override string GetHardwareIDString()
        {
            return (string)OzWindowsIdentifier.Identifier("Win32_VideoController", "PNPDeviceID");
        }

    }
}
