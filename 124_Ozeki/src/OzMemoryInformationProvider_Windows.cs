/*
 * Fills the base provider's memory facts once, in the constructor, from WMI. Visible and virtual
 * sizes come from the operating system. Name, capacity, speed, type and form factor come from the
 * memory modules, and the slot count from the memory array. Free memory is queried again on each
 * call.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Microsoft.VisualBasic.Devices;

namespace Ozeki
{
    public class OzMemoryInformationProvider_Windows : OzMemoryInformationProvider
    {
        readonly ObjectQuery wql;
        ManagementObjectSearcher searcher;

        const string hwInfo = "Win32_OperatingSystem";

        public static void TakeOver()
        {
            SetInstance(new OzMemoryInformationProvider_Windows());
        }

        public OzMemoryInformationProvider_Windows()
        {
            //https://msdn.microsoft.com/en-us/library/windows/desktop/aa394239(v=vs.85).aspx
            wql = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
            searcher = new ManagementObjectSearcher(wql);
            // The values come from the last operating system instance returned. The direct ulong
            // casts require both properties to be present.
            foreach (ManagementObject item in searcher.Get())
            {
                TotalVisibleMemorySize = (ulong)item["TotalVisibleMemorySize"];
                TotalVirtualMemorySize = (ulong)item["TotalVirtualMemorySize"];
            }

            // Name holds only the first module's name. Capacity, Speed, MemoryTypes and FormFactor
            // hold one entry per module, in the order WMI returns them.
            Name = OzWindowsIdentifier.Identifier<string>("Win32_PhysicalMemory", "Name");
            Capacity = OzWindowsIdentifier.Identifiers<ulong>("Win32_PhysicalMemory", "Capacity");
            Speed = OzWindowsIdentifier.Identifiers<uint>("Win32_PhysicalMemory", "Speed");
            MemoryDevices = OzWindowsIdentifier.Identifier<ushort>("Win32_PhysicalMemoryArray", "MemoryDevices");
            List<ushort> mtypes = OzWindowsIdentifier.Identifiers<ushort>("Win32_PhysicalMemory", "MemoryType");
            MemoryTypes = new List<MemoryType>();
            // Each numeric code is cast straight to the enum, so a code without a named member is
            // kept as a bare number.
            foreach (var item in mtypes)
            {
                MemoryTypes.Add((MemoryType)item);
            }
            List<ushort> ff = OzWindowsIdentifier.Identifiers<ushort>("Win32_PhysicalMemory", "FormFactor");
            FormFactor = new List<FormFactor>();
            foreach (var item in ff)
            {
                FormFactor.Add((FormFactor)item);
            }
        }

        /// <summary>
        /// Returns 0 when the query fails or yields no value.
        /// </summary>
        public override ulong FreePhysicalMemory()
        {
            object o = OzWindowsIdentifier.Identifier(hwInfo, "FreePhysicalMemory");
            return o == null ? 0 : (ulong)o;
        }

        public override ulong FreeVirtualMemory()
        {
            object o = OzWindowsIdentifier.Identifier(hwInfo, "FreeVirtualMemory");
            return o == null ? 0 : (ulong)o;
        }

        /// <summary>
        /// Converts the total visible size with the base class's Convert and the kilobyte ratio,
        /// then rounds the result to four decimal places.
        /// </summary>
        protected override double GetCapacity()
        {
            //in kilobytes
            return Math.Round(Convert(TotalVisibleMemorySize, ConversionRatio.KiloByte), 4);
        }
    }
}
