/*
 * Fills the memory-information singleton from /proc/meminfo. Module details such as capacity,
 * speed and form factor are left empty or Unknown. Totals are read once in the constructor, while
 * the free-memory methods reread the file on each call. GetMemoryInformationLinux maps the base
 * class's key names to meminfo field names.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ozeki
{
    public class OzMemoryInformationProvider_Linux : OzMemoryInformationProvider
    {
        public static void TakeOver()
        {
            SetInstance(new OzMemoryInformationProvider_Linux());
        }

        public OzMemoryInformationProvider_Linux()
        {
            Name = string.Empty;
            Capacity = new List<ulong>();
            Speed = new List<uint>();
            MemoryDevices = 0;
            MemoryTypes = new List<MemoryType> { MemoryType.Unknown };
            FormFactor = new List<FormFactor>();
            TotalVisibleMemorySize = GetMemoryInformationLinux("TotalVisibleMemorySize");
            TotalVirtualMemorySize = GetMemoryInformationLinux("TotalVirtualMemorySize");
        }

        public override ulong FreePhysicalMemory()
        {
            return GetMemoryInformationLinux("FreePhysicalMemory");
        }

        public override ulong FreeVirtualMemory()
        {
            return GetMemoryInformationLinux("FreeVirtualMemory");
        }

        /// <summary>
        /// Unknown keys map to an empty name that matches no line, so the fallback "0 kb" parses to
        /// 0. Example: the line "MemTotal:   8000000 kB" splits on ':' into two parts, the second
        /// trims to "8000000 kB", and its first space-separated token gives 8000000, in kB as
        /// meminfo reports.
        /// </summary>
        static ulong GetMemoryInformationLinux(string winKey)
        {
            string linxKey;
            switch (winKey)
            {
                case "FreePhysicalMemory": linxKey = "MemFree"; break;
                case "TotalVisibleMemorySize": linxKey = "MemTotal"; break;
                case "TotalVirtualMemorySize": linxKey = "SwapTotal"; break;
                case "FreeVirtualMemory": linxKey = "SwapFree"; break;
                default: linxKey = string.Empty; break;
            }

            string value = "0 kb";
            string[] memInfoLines = File.ReadAllLines("/proc/meminfo");

            foreach (string line in memInfoLines)
            {
                string[] memInfoValuePair = line.Split(':');
                // Requiring exactly two parts skips lines with no colon or with extra colons.
                if (memInfoValuePair.Length == 2 && memInfoValuePair[0] == linxKey)
                {
                    value = memInfoValuePair[1];
                    value = value.Trim();
                    break;
                }
            }

            return ulong.Parse(value.Split(' ')[0]); // The number is in the first place followed by the unit (kB)
        }

        /// <summary>
        /// Sums the module capacities, converts with ConversionRatio.KBToMB, divides by 1024 and
        /// rounds to four decimals. With the empty list set in the constructor, the result is 0.
        /// </summary>
        protected override double GetCapacity()
        {
            List<ulong> capacityList = Capacity;

            ulong capacity = 0;
            foreach (var c in capacityList)
            {
                capacity = capacity + c;
            }

            return System.Math.Round((double)Convert(capacity, ConversionRatio.KBToMB) / 1024, 4);
        }
    }
}
