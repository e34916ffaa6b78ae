/*
 * Uses the MAC address of the first network adapter WMI returns as the network hardware ID.
 */
using System.Management;

namespace Ozeki
{
    public class OzHardwareIDNetwork_Windows : OzHardwareIDNetworkBase
    {
        public override string GetHardwareIDString()
        {
            return (string)OzWindowsIdentifier.Identifier("Win32_NetworkAdapter", "MACAddress");
        }

    }
}
