namespace Ozeki
{
    /// <summary>
    /// The SMS feature: registers the SMS connection types (SMPP, UCP, CIMD2, SNPP, HTTP, HTTP
    /// REST, HTTP server) so they can be chosen and created, and holds the speed limit the license
    /// gives.
    /// </summary>
    [OzA_NiceTypeName("SMS")]
    public class OzFeatureSMS : OzFeature
    {
        private static readonly object _sync = new object();
        private static OzFeatureSMS _instance;

        /// <summary>
        /// Messages per minute the license allows (0: no limit); set by OzSpeedlimitBusyInspector.
        /// </summary>
        public static int MPMLimit;

        public static OzFeatureSMS Instance
        {
            get
            {
                if (_instance != null) return _instance;
                lock (_sync)
                {
                    if (_instance == null) _instance = new OzFeatureSMS();
                    return _instance;
                }
            }
        }

        private OzFeatureSMS()
        {
        }

        protected override void DoRegisterTypes()
        {
            OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_SMSClient_SMPP));
            OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_SMSClient_UCP));
            OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_SMSClient_CIMD2));
            OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_SMSClient_SNPP));
            OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_SMSClient_Http));
            OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_SMSClient_HttpRest));
            OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_HTTPServer));
        }

        /// <summary>
        /// The best license of the program (activated before trial, unexpired first); null when none.
        /// </summary>
        public OzLicenseCode GetBestSMSLicense()
        {
            return OzLicenseCodeManager.Instance.GetBestLicenseCode(ProgramSettings.ProductCode);
        }

        /// <summary>
        /// Logs the speed limit that applies to SMS connections.
        /// </summary>
        public static void LogMPMLimit(OzLogSource logSource)
        {
            OzLogger.Log(logSource, LogLevel.Information, MPMLimit > 0
                ? "SMS speed limit: " + MPMLimit + " messages per minute."
                : "SMS speed limit: none.");
        }
    }
}
