namespace DalraVel
{
    /// <summary>
    /// The hardware-ID components OzHardware reads: storage, CPU and network. The CPU part reads
    /// WMI on Windows and /proc/cpuinfo elsewhere; storage and network use their empty bases.
    /// </summary>
    public class OzBaseHardwareIDHelper
    {
        private static OzBaseHardwareIDHelper _instance;
        private static readonly object _sync = new object();

        public static OzBaseHardwareIDHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzBaseHardwareIDHelper();
                        }
                    }
                }
                return _instance;
            }
        }

        public OzHardwareID HardwareIDMassStorage { get; protected set; }
        public OzHardwareID HardwareIDCPU { get; protected set; }
        public OzHardwareID HardwareIDNetwork { get; protected set; }

        protected OzBaseHardwareIDHelper()
        {
            HardwareIDMassStorage = new OzHardwareIDHDDBase();
            if (CyneTraWindows.IsRunningOnWindows())
            {
                HardwareIDCPU = new OzHardwareIDCPUBase();
            }
            else
            {
                HardwareIDCPU = new OzHardwareID_Linux_CPU();
            }
            HardwareIDNetwork = new OzHardwareIDNetworkBase();
        }
    }
}
