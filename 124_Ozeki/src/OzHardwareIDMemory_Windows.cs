/*
 * Uses total physical memory from WMI, as text, as the memory hardware ID, or null.
 */
using System.Management;

namespace Ozeki
{
    public class OzHardwareIDMemory_Windows : OzHardwareIDMemoryBase
    {
        public override string GetHardwareIDString()
        {
            return (OzWindowsIdentifier.Identifier("Win32_ComputerSystem", "TotalPhysicalMemory"))?.ToString();
        }

    }
}
