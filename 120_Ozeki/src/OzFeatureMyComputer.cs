using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Reflection;

namespace Ozeki
{
    /// <summary>
    /// This computer as the program sees it: the program's version, the station ID that names this
    /// installation to other stations, whether diagnostics are collected, how far the start has
    /// got, and the network changes the screens follow.
    /// </summary>
    [OzA_NiceTypeName("My computer")]
    public class OzFeatureMyComputer : OzFeature
    {
        private static readonly object _sync = new object();
        private static OzFeatureMyComputer _instance;

        public static OzFeatureMyComputer Instance
        {
            get
            {
                if (_instance != null) return _instance;
                lock (_sync)
                {
                    return _instance ??= new OzFeatureMyComputer();
                }
            }
        }

        /// <summary>
        /// The version of the program (its main assembly, or the one the version part loads).
        /// </summary>
        public static Version MasterVersion { get; set; } = typeof(OzFeatureMyComputer).Assembly.GetName().Version ?? new Version(1, 0, 0);

        /// <summary>
        /// The day the program was released; MinValue when it is not known.
        /// </summary>
        public static DateTime ReleaseDate { get; set; } = DateTime.MinValue;

        public static bool EnableDiagnostics;

        /// <summary>
        /// Turns diagnostic data collection on in the kernel configuration; it takes effect at the
        /// next start.
        /// </summary>
        public static void TurnOnDiagnostics()
        {
            saveDiagnostics(true);
        }

        public static void TurnOffDiagnostics()
        {
            saveDiagnostics(false);
        }

        private static void saveDiagnostics(bool enabled)
        {
            OzConf_KernelBase config = OzConfigManager.Instance.Select<OzConf_KernelBase>(OzConf_KernelBase.ConfigID);
            if (config == null) return;
            config.EnableDiagnostics = enabled;
            OzConfigManager.Instance.UpdateItem(config);
        }

        /// <summary>
        /// This computer's hardware ID, the one licenses are bound to.
        /// </summary>
        public static string HardwareID
        {
            get { return OzHardware.Instance.ID; }
        }

        public OzHardware Hardware
        {
            get { return OzHardware.Instance; }
        }

        /// <summary>
        /// This computer as other stations are told about it.
        /// </summary>
        public OzHardwareDescription HardwareDescription
        {
            get { return OzHardwareDescription.Create(); }
        }

        /// <summary>
        /// The computer's network name.
        /// </summary>
        public string DeviceName
        {
            get { return Environment.MachineName; }
        }

        /// <summary>
        /// The name people know this computer by; the network name until one is set. Kept in the
        /// kernel configuration.
        /// </summary>
        public string DeviceNameFriendly
        {
            get { return OzConfigManager.Instance.LoadStringFromKernelConfig("DeviceNameFriendly", DeviceName); }
            set { OzConfigManager.Instance.SaveStringInKernelConfig("DeviceNameFriendly", value ?? DeviceName); }
        }

        public static OzStartupState StartupState { get; private set; } = OzStartupState.Stopped;

        private static string _stationID;

        /// <summary>
        /// This installation's name towards other stations: a hash of the hardware ID and the
        /// product name, e.g. "1a2b3c4d_OZEKI_10". Built once per process.
        /// </summary>
        public static string StationID
        {
            get
            {
                return _stationID ??= ZaltaVel.FileHashFromHardwareId + "_" + (ProgramSettings.ProductName ?? "OZEKI").Replace(' ', '_').ToUpperInvariant();
            }
        }

        public event EventHandler<OzEventArgs<string>> OnIPUpdated;

        /// <summary>
        /// The IPv4 address of the default network interface, or null when there is none.
        /// </summary>
        public string IPAddress
        {
            get { return OzNetworkInfo.Instance.DefaultIP?.ToString(); }
        }

        /// <summary>
        /// The public addresses other parties reported for this computer, with the time each was
        /// last reported.
        /// </summary>
        public ConcurrentDictionary<string, DateTime> PublicIPAddresses { get; } = new ConcurrentDictionary<string, DateTime>();

        /// <summary>
        /// The public address reported last; null while none is known.
        /// </summary>
        public string PublicIPAddress { get; private set; }

        /// <summary>
        /// Records the public address another party saw this computer from.
        /// </summary>
        public void RegisterPublicIP(string ip)
        {
            if (string.IsNullOrWhiteSpace(ip)) return;
            ip = ip.Trim();
            PublicIPAddresses[ip] = OzDateTime.Now;
            if (PublicIPAddress == ip) return;
            PublicIPAddress = ip;
            OzLogger.Log(LogSource, LogLevel.Info, "Public IP address: " + ip);
            CallOnIPUpdated(ip);
        }

        public bool IsNetworkConnectionAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        public event EventHandler OnNetworkConnectionEstablished;

        public event EventHandler OnNetworkConnectionLost;

        /// <summary>
        /// Raised when the computer resumes from sleep.
        /// </summary>
        public event EventHandler OnWakeUp;

        public void CallOnComputerPowerModeResume()
        {
            OnWakeUp.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Nothing in the program follows a suspend; the platform part reports it for the log.
        /// </summary>
        public void CallOnComputerPowerModeSuspend()
        {
        }

        /// <summary>
        /// Nothing in the program follows battery or power source changes.
        /// </summary>
        public void CallOnComputerPowerModeStatusChange()
        {
        }

        private readonly List<Action> _startActions = new List<Action>();
        private readonly List<Action> _stopActions = new List<Action>();

        /// <summary>
        /// A platform part's action to run when this feature starts (e.g. watching power events).
        /// </summary>
        public void RegisterStartActions(Action action)
        {
            if (action != null) lock (_startActions) _startActions.Add(action);
        }

        public void RegisterStopActions(Action action)
        {
            if (action != null) lock (_stopActions) _stopActions.Add(action);
        }

        private static void runActions(List<Action> actions)
        {
            Action[] copy;
            lock (actions) copy = actions.ToArray();
            foreach (Action action in copy) action();
        }

        private void networkInfo_OnInternetConnectionAvailabilityChange(object sender, OzEventArgs<bool> e)
        {
            if (e.Item)
                OnNetworkConnectionEstablished.Raise(this, EventArgs.Empty);
            else
                OnNetworkConnectionLost.Raise(this, EventArgs.Empty);
        }

        private static readonly OzDiskDriveMonitor _diskDriveMonitor = new OzDiskDriveMonitor();

        /// <summary>
        /// Tells when drives come and go.
        /// </summary>
        public static OzDiskDriveMonitor DiskDriveMonitor
        {
            get { return _diskDriveMonitor; }
        }

        public event EventHandler OnNetworkEnvironmentChanged;

        public void CallOnIPUpdated(string ip)
        {
            OnIPUpdated?.Invoke(this, new OzEventArgs<string>(ip));
        }

        public void CallOnNetworkEnvironmentChanged()
        {
            OnNetworkEnvironmentChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void DoStart()
        {
            StartupState = OzStartupState.Starting;
            OzLogger.Log(LogSource, LogLevel.Info, "Station ID: " + StationID + ", version " + MasterVersion);
            OzNetworkInfo.Instance.OnInternetConnectionAvailabilityChange += networkInfo_OnInternetConnectionAvailabilityChange;
            runActions(_startActions);
        }

        protected override void DoStartCompleted()
        {
            StartupState = OzStartupState.Started;
        }

        protected override void DoStop()
        {
            OzNetworkInfo.Instance.OnInternetConnectionAvailabilityChange -= networkInfo_OnInternetConnectionAvailabilityChange;
            runActions(_stopActions);
            StartupState = OzStartupState.Stopped;
        }
    }
}
