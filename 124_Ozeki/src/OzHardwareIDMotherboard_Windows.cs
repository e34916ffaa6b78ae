/*
 * Reads the computer system product UUID from WMI once, at construction, and returns that cached
 * value as the motherboard hardware ID.
 */
using System.Management;

namespace Ozeki
{
    public class OzHardwareIDMotherboard_Windows : OzHardwareIDMotherboardBase
    {
        string _uuid = "";
        public OzHardwareIDMotherboard_Windows()
        {
            _uuid = OzWindowsIdentifier.Identifier<string>("Win32_ComputerSystemProduct", "UUID");
        }
        public override string GetHardwareIDString()
        {
            return _uuid;
        }
    }
}
