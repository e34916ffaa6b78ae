/*
 * Reports CPU facts on Linux by reading the kernel's /proc files, and relies on the
 * performance-counter base class for utilisation. IdentifierInit fills the identifier, name,
 * logical processor count, core count and address width. The logical processor count is the number
 * of lines keyed "processor" in /proc/cpuinfo, and the core count is the first "cpu cores" value.
 * UpTime formats /proc/uptime as days:hours:minutes:seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using System.Text;
using System.IO;

namespace Ozeki
{
    public class OzCPUInformationProider_Linux : OzCPUInformationProvider_LinuxBase
    {
        public static void TakeOver()
        {
            OzCPUInformationProvider.SetInstance(new OzCPUInformationProider_Linux());
        }

        public override uint GetNumberOfProcesses()
        {
            // Counts all processes that Process.GetProcesses returns, not just this program's.
            return (uint)Process.GetProcesses().Length;
        }

        const string _pathToUptime = "/proc/uptime";
        const string _pathToCpuId = "/proc/cpuinfo";

        protected override void IdentifierInit()
        {
            ProcessorID = OzBaseHardwareIDHelper.Instance.GetHardwareIDCPU();
            Name = OzHardwareID_Linux_CPU.Name;
            // Starts at zero because the loop increments it once per "processor" line. If
            // /proc/cpuinfo is missing it stays zero, and NumberOfCores is not set here.
            NumberOfLogicalProcessors = 0;

            Dictionary<string, string> cpuInfoDict = new Dictionary<string, string>();

            if (File.Exists(_pathToCpuId))
            {
                foreach (var cpuInfo in File.ReadAllLines(_pathToCpuId))
                {
                    // Lines are split on every colon. A value that itself contains a colon gives
                    // more than two parts, so that line is skipped, as are blank separator lines,
                    // which give one part.
                    var parth = cpuInfo.Split(':');
                    if (parth.Length == 2)
                    {
                        var key = parth[0].Trim();
                        if (key.Equals("processor"))
                        {
                            NumberOfLogicalProcessors++;
                        }
                        var value = parth[1].Trim();

                        // cpuinfo repeats each key once per processor. Keeping only the first
                        // occurrence means later blocks never overwrite the first processor's
                        // values.
                        if (!cpuInfoDict.ContainsKey(key))
                        {
                            cpuInfoDict.Add(key, value);
                        }
                    }
                }

                if (cpuInfoDict.ContainsKey("cpu cores"))
                {
                    // If each block holds "cpu cores : 4", this gives 4 even when eight
                    // "processor" lines made NumberOfLogicalProcessors 8.
                    NumberOfCores = uint.Parse(cpuInfoDict["cpu cores"]);
                }
                else
                {
                    NumberOfCores = NumberOfLogicalProcessors;
                }
            }

            // Pointer size gives the bitness of the running process, not of the CPU: a 32-bit
            // runtime on a 64-bit machine reports 32.
            if (IntPtr.Size == 4)
            {
                AddressWidth = 32;
            }
            else
            {
                AddressWidth = 64;
            }
        }

        public static string UpTime
        {
            get
            {
                if (!File.Exists(_pathToUptime))
                {
                    return "00:00:00:00";
                }
                // The first field is seconds since boot, e.g. "93784.52", which is 1 day 2 h 3 min
                // 4 s and is formatted as "01:02:03:04".
                var uptimeStr = File.ReadAllLines(_pathToUptime)[0].Split(' ')[0];
                var uptimeTs = TimeSpan.FromSeconds(CyneTraStrings.ToDoubleInvariant(uptimeStr));

                var sb = new StringBuilder();

                sb.Append(FixTimeValue(uptimeTs.Days));
                sb.Append(":");
                sb.Append(FixTimeValue(uptimeTs.Hours));
                sb.Append(":");
                sb.Append(FixTimeValue(uptimeTs.Minutes));
                sb.Append(":");
                sb.Append(FixTimeValue(uptimeTs.Seconds));

                return sb.ToString();
            }
        }

        private static string FixTimeValue(int value)
        {
            // Pads single digits to two; 100 or more days print with three digits.
            if (value < 10)
            {
                return "0" + value.ToString();
            }
            return value.ToString();
        }
    }
}
