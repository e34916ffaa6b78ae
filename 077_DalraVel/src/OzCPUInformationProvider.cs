/*
 * OzCPUCoreInfo holds a per-core usage snapshot, and OzCPUInformationProvider defines the
 * processor values that a platform subclass must supply. Fixed facts such as name, core counts and
 * maximum clock have protected setters and are filled once by the subclass in IdentifierInit. Live
 * values such as utilization, clock speed, voltage and process count are properties that call the
 * abstract getters on every read. Handle and thread totals are computed here by walking all
 * running processes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace DalraVel
{
    public class OzCPUCoreInfo
    {
        public string Name { get; private set; }
        public ulong Usage { get; private set; }
        public uint InterruptsPersec { get; private set; }

        public OzCPUCoreInfo(string name, ulong usage, uint interrupt)
        {
            // Underscores are removed from the name, so the instance "_Total" with usage 12
            // becomes "Total" and ToString prints "CoreTotal 12%".
            Name = name.Replace("_", string.Empty);
            Usage = usage;
            InterruptsPersec = interrupt;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Core").Append(Name).Append(" ").Append(Usage).Append("%");
            return sb.ToString();
        }
    }

    public abstract class OzCPUInformationProvider
    {
        protected abstract float GetUtilization();

        public abstract float GetUtilizationByOwnProc(string procID, string name);
        public abstract float GetSystemUpTime();
        public abstract uint GetCurrentClockSpeed();
        public abstract uint GetExtClock();
        public abstract ushort GetCurrentVoltage();
        public abstract uint GetNumberOfProcesses();

        public abstract List<OzCPUCoreInfo> CpuCoreInfos();

        public static OzCPUInformationProvider Instance { get; private set; }
        public string ProcessorID { get; protected set; }
        public string Manufacturer { get; protected set; }
        public string Name { get; protected set; }
        /// <summary>
        /// Each read calls GetUtilization again, so two reads in a row can differ.
        /// </summary>
        public float Utilization { get { return GetUtilization(); } }
        public virtual int TotalHandleCount { get { return GetTotalHandleCount(); } }

        /// <summary>
        /// Sums HandleCount over the processes Process.GetProcesses returns at the moment of the
        /// call. The total is a snapshot, and exceptions from individual processes are not caught
        /// here.
        /// </summary>
        public virtual int GetTotalHandleCount()
        {
            Process[] prcs = Process.GetProcesses();
            int count = 0;
            foreach (Process prc in prcs)
            {
                count += prc.HandleCount;
            }
            return count;
        }

        public int TotalThreadCount { get { return GetTotalThreadCount(); } }

        /// <summary>
        /// Walks the processes the same way as the handle total, adding the size of each process's
        /// thread collection.
        /// </summary>
        public virtual int GetTotalThreadCount()
        {
            Process[] prcs = Process.GetProcesses();
            int count = 0;
            foreach (Process prc in prcs)
            {
                count += prc.Threads.Count;
            }
            return count;
        }
        public uint MaxClockSpeed { get; protected set; }
        public uint CurrentClockSpeed { get { return GetCurrentClockSpeed(); } }
        public uint ExtClock { get { return GetExtClock(); } }
        public ushort CurrentVoltage { get { return GetCurrentVoltage(); } }
        public uint NumberOfProcesses { get { return GetNumberOfProcesses(); } }
        public uint NumberOfCores { get; protected set; }
        public uint NumberOfLogicalProcessors { get; protected set; }
        public string SerialNumber { get; protected set; }
        public ushort AddressWidth { get; protected set; }
        public string Version { get; protected set; }

        protected OzCPUInformationProvider()
        {
        }

        /// <summary>
        /// Subclasses fill the identity properties with protected setters here; the Windows
        /// subclass calls it from its constructor.
        /// </summary>
        protected abstract void IdentifierInit();
    }
}
