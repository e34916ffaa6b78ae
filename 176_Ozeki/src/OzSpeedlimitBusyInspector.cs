/*
 * Throttles submits on SMS network connections to the messages-per-minute limit of the best SMS
 * license. Install computes the per-message delay, registers the instance as the connection
 * manager's busy inspector, and recomputes the delay whenever the license changes; Uninstall
 * undoes both. SubmitStarted adds up how much sooner each submit came than the delay, and sleeps
 * the calling thread once that total exceeds 300 ms. All timing state is static and shared by
 * every caller.
 */
using System;
using System.Threading;

namespace Ozeki
{
    public class OzSpeedlimitBusyInspector : IOzBusyInspector
    {
        // Lock handler object.
        private static readonly object _sync = new object();

        private static OzSpeedlimitBusyInspector _instance;

        public static OzSpeedlimitBusyInspector Instance
        {
            get
            {
                // Optimization for speed.
                if (_instance != null)
                {
                    return _instance;
                }

                lock (_sync)
                {
                    // Checked again under the lock, so two first callers create only one instance.
                    if (_instance == null)
                    {
                        _instance = new OzSpeedlimitBusyInspector();
                    }

                    return _instance;
                }
            }
        }

        protected OzSpeedlimitBusyInspector()
        {
        }

        public void Install()
        {
            initSpeedLimit();
            OzConnectionManager.BusyInspector = this;

            OzFeatureLicensing.Instance.OnLicenseUpdated += Instance_OnLicenseUpdated;
        }

        public void Uninstall()
        {
            OzFeatureLicensing.Instance.OnLicenseUpdated -= Instance_OnLicenseUpdated;

            OzConnectionManager.BusyInspector = null;
        }

        /// <summary>
        /// Milliseconds wanted between submits; 0 disables waiting.
        /// </summary>
        private static int DelayInTicks;
        private static int previousTick;
        private static int sleepTime;
        private static void initSpeedLimit()
        {
            DelayInTicks = 0;
            previousTick = Environment.TickCount;

            // A missing license or limitation, a limitation of another type, or an unparsable
            // value leaves DelayInTicks at 0 and MPMLimit unchanged.
            var license = OzFeatureSMS.Instance.GetBestSMSLicense();
            if (license == null)
            {
                return;
            }

            var limitation = license.Limitations.GetLimitation("CA");
            if (limitation == null)
            {
                return;
            }

            var limit = limitation as OzLimitationSpeedLimitMPM;
            if (limit == null)
            {
                return;
            }

            int speedLimit = 0;
            if (!int.TryParse(limit.GetValue(), out speedLimit))
            {
                return;
            }

            if (speedLimit != 0)
            {
                // Example: a limit of 120 per minute gives 60000 / 120 = 500 ms between submits.
                DelayInTicks = (1000 * 60) / speedLimit;
            }
            OzFeatureSMS.MPMLimit = speedLimit;
        }

        public bool IsBusy(OzC c)
        {
            // Never reports busy; limiting is done by blocking inside SubmitStarted.
            return false;
        }

        public void SubmitStarted(OzC c)
        {
            if (!(c is IOzSMSNetConnection))
            {
                return;
            }

            var actualTick = Environment.TickCount;

            // Check for overflow.
            if (previousTick > actualTick)
            {
                previousTick = actualTick;
                return;
            }

            var elapseTime = actualTick - previousTick;
            if (DelayInTicks > elapseTime)
            {
                // Example: with a 200 ms delay and submits 50 ms apart, the total grows to 150,
                // 300, then 450; only at 450 does it exceed 300, and the thread sleeps 450 ms.
                sleepTime += DelayInTicks - elapseTime;
            }

            if (sleepTime > 300)
            {
                Thread.Sleep(sleepTime);
                sleepTime = 0;
            }
            // Read after any sleep, so the sleep counts as time already waited for the next
            // submit.
            previousTick = Environment.TickCount;
        }

        private static void Instance_OnLicenseUpdated(object sender, EventArgs e)
        {
            initSpeedLimit();
        }
    }
}
