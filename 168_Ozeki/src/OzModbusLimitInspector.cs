/*
 * Works out how many Modbus lines the current licence allows. Both Install and MaxModbusLineCount
 * recompute the value from the best licence on every call, so nothing is cached.
 */
namespace Ozeki
{
    public class OzModbusLimitInspector
    {

        private static readonly object _sync = new object();
        private static OzModbusLimitInspector _instance;

        public static int MaxModbusLineCount { get => getModbusLineCount(); }

        public void Install()
        {
            getModbusLineCount();
        }

        public static int getModbusLineCount()
        {
            OzLicenseCode code = OzFeatureModbus.Instance.GetBestLicense();
            // An expired licence gives 0 and logs an error, and a trial gives 4. Otherwise the
            // value is the M limitation that the licence code manager reports.
            if (code.IsExpired)
            {
                OzLogger.Log(OzFeatureModbus.Instance.LogSource, LogLevel.ERROR, "Your Modbus license has expired. You cannot install connections");
                return 0;
            }
            else if (code.IsTrial)
            {
                return 4;
            }
            else
            {
                return OzLicenseCodeManager.Instance.GetIntLimitation("M");
            }
        }

        public static OzModbusLimitInspector Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzModbusLimitInspector();
                    return _instance;
                }
            }
        }

        protected OzModbusLimitInspector()
        { }
    }
}
