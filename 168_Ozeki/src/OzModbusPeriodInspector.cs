/*
 * Checks on a schedule whether the Modbus licence has expired. If it has, the check disconnects
 * every Modbus connection and logs the reason to the feature and to each line. Install schedules
 * the check on the background CPU thread, and Instance shares one object.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{

    public class OzModbusPeriodInspector
    {

        private static readonly object _sync = new object();
        private static OzModbusPeriodInspector _instance;

        public void Install()
        {
            // Scheduled under a fixed name with a five-minute time span.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzModbusPeriodInspector/Check", checkServicePeriod, System.TimeSpan.FromMinutes(5), false);
        }

        /// <summary>
        /// GetBestLicense installs a trial licence first when none exists, so the licence it
        /// returns may be a fresh trial.
        /// </summary>
        private void checkServicePeriod()
        {
            if (OzFeatureModbus.Instance.GetBestLicense().IsExpired)
            {
                List<OzC> modbusConns = getModbusLines();
                // With no Modbus lines present, nothing is logged.
                if (modbusConns.Count == 0)
                {
                }
                else
                {
                    OzLogger.Log(OzFeatureModbus.Instance.LogSource, LogLevel.Error, "Your modbus license has expired. Stopping modbus services.");
                    foreach (OzC conn in modbusConns)
                    {
                        // Each line is disconnected, then the reason is logged to that line's own
                        // log source.
                        conn.Disconnect("");
                        OzLogger.Log(conn.LogSource, LogLevel.Error, "Your modbus license has expired. This line is disconnected. Please purchase a license.");
                    }
                }
            }
        }

        /// <summary>
        /// Selects every connection that is a Modbus connection, whatever its transport.
        /// </summary>
        private List<OzC> getModbusLines()
        {
            return
            OzConnectionManager.Instance.Select()
                .Where(x => (x is OzC_ModbusConn))
            .Query();
        }

        public static OzModbusPeriodInspector Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzModbusPeriodInspector();
                    return _instance;
                }
            }
        }

        protected OzModbusPeriodInspector()
        { }
    }
}
