using System;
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
        /// The version of the program (its main assembly).
        /// </summary>
        public static Version MasterVersion { get; } = typeof(OzFeatureMyComputer).Assembly.GetName().Version ?? new Version(1, 0, 0);

        public static bool EnableDiagnostics;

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

        public event EventHandler OnNetworkEnvironmentChanged;

        public void CallOnIPUpdated(string ip)
        {
            _ipAddress = ip;
            OnIPUpdated?.Invoke(this, new OzEventArgs<string>(ip));
        }

        private string _ipAddress;

        /// <summary>
        /// This computer's address for the URLs it gives out: the last one reported through
        /// CallOnIPUpdated, else its first IPv4 address that is not a loopback, else 127.0.0.1.
        /// </summary>
        public string IPAddress
        {
            get
            {
                if (!string.IsNullOrEmpty(_ipAddress))
                    return _ipAddress;
                try
                {
                    foreach (var ip in System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName()))
                        if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !System.Net.IPAddress.IsLoopback(ip))
                            return ip.ToString();
                }
                catch (Exception)
                {
                }
                return "127.0.0.1";
            }
        }

        public void CallOnNetworkEnvironmentChanged()
        {
            OnNetworkEnvironmentChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void DoStart()
        {
            StartupState = OzStartupState.Starting;
            OzLogger.Log(LogSource, LogLevel.Info, "Station ID: " + StationID + ", version " + MasterVersion);
        }

        protected override void DoStartCompleted()
        {
            StartupState = OzStartupState.Started;
        }

        protected override void DoStop()
        {
            StartupState = OzStartupState.Stopped;
        }
    }
}
