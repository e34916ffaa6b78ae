/*
 * Registers the plain modem GPS connection as an application type, and its SMS-connection variant
 * both as an SMS client and as an SMS network connection. A single instance is created lazily
 * through Instance.
 */
namespace Ozeki
{
    internal class OzFeatureModemGPS : OzFeature
    {
        private static readonly object _sync = new object();

        protected override void DoRegisterTypes()
        {
            OzTypeSelector_Reg<OzC_Application>.RegisterType(typeof(OzC_ModemGPS));
            OzTypeSelector_Reg<OzC_SMSClient>.RegisterType(typeof(OzC_ModemGPS_ISMSConnection));
            OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_ModemGPS_ISMSConnection));
        }

        private static OzFeatureModemGPS _instance;
        public static OzFeatureModemGPS Instance
        {
            get
            {
                if (_instance != null) return _instance;
                lock (_sync)
                {
                    // This second check inside the lock means that two threads which both passed
                    // the first check still create only one instance.
                    if (_instance != null) return _instance;
                    _instance = new OzFeatureModemGPS();
                }
                return _instance;
            }
        }
        private OzFeatureModemGPS()
        {
        }

    }
}
