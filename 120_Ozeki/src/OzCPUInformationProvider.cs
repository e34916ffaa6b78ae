using System.Diagnostics;

namespace Ozeki
{
    /// <summary>
    /// Base for per-platform CPU data: identity values are set once by IdentifierInit (on their
    /// first read), the others are read live on every property access.
    /// </summary>
    public abstract class OzCPUInformationProvider
    {
        public static OzCPUInformationProvider Instance { get; private set; }

        protected static void SetInstance(OzCPUInformationProvider instance)
        {
            Instance = instance;
        }

        private bool _identified;
        private string _processorID, _manufacturer, _name, _serialNumber;
        private uint _numberOfCores, _numberOfLogicalProcessors;
        private ushort _addressWidth;
        private string _version;
        private uint _maxClockSpeed;

        private void identify()
        {
            if (_identified)
                return;
            _identified = true;
            IdentifierInit();
        }

        protected abstract float GetUtilization();
        public abstract float GetUtilizationByOwnProc(string procID, string name);
        public abstract float GetSystemUpTime();
        public abstract uint GetNumberOfProcesses();
        protected abstract void IdentifierInit();

        /// <summary>
        /// Readings that only some platforms give (Windows reads them through WMI): 0 or an empty
        /// list where the provider does not override them.
        /// </summary>
        public virtual uint GetCurrentClockSpeed() { return 0; }
        public virtual uint GetExtClock() { return 0; }
        public virtual ushort GetCurrentVoltage() { return 0; }
        public virtual System.Collections.Generic.List<OzCPUCoreInfo> CpuCoreInfos() { return new System.Collections.Generic.List<OzCPUCoreInfo>(); }

        public string ProcessorID { get { identify(); return _processorID; } protected set { _processorID = value; } }
        public string Manufacturer { get { identify(); return _manufacturer; } protected set { _manufacturer = value; } }
        public string Name { get { identify(); return _name; } protected set { _name = value; } }
        public float Utilization { get { return GetUtilization(); } }
        public uint NumberOfProcesses { get { return GetNumberOfProcesses(); } }
        public uint NumberOfCores { get { identify(); return _numberOfCores; } protected set { _numberOfCores = value; } }
        public uint NumberOfLogicalProcessors { get { identify(); return _numberOfLogicalProcessors; } protected set { _numberOfLogicalProcessors = value; } }
        public ushort AddressWidth { get { identify(); return _addressWidth; } protected set { _addressWidth = value; } }
        public string SerialNumber { get { identify(); return _serialNumber; } protected set { _serialNumber = value; } }
        public string Version { get { identify(); return _version; } protected set { _version = value; } }
        public uint MaxClockSpeed { get { identify(); return _maxClockSpeed; } protected set { _maxClockSpeed = value; } }

        /// <summary>
        /// The CPU of this machine for people, e.g. "Intel(R) Core(TM) i5 (4 cores)"; empty when no
        /// provider is installed.
        /// </summary>
        public static string GetCPUDescription()
        {
            if (Instance == null)
                return string.Empty;
            return Instance.Name + " (" + Instance.NumberOfCores + " cores)";
        }

        /// <summary>
        /// Walks every process on each call, like TotalThreadCount.
        /// </summary>
        public int TotalHandleCount
        {
            get
            {
                int count = 0;
                foreach (Process prc in Process.GetProcesses())
                    count += prc.HandleCount;
                return count;
            }
        }

        /// <summary>
        /// Walks every process on each call, so frequent polling is costly.
        /// </summary>
        public int TotalThreadCount
        {
            get
            {
                int count = 0;
                foreach (Process prc in Process.GetProcesses())
                    count += prc.Threads.Count;
                return count;
            }
        }
    }
}
