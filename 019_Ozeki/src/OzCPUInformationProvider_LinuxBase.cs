/*
 * Supplies CPU utilisation, own-process utilisation and system uptime from performance counters.
 * The constructor creates the system-wide counters on a background task, so the getters return 0
 * until that task finishes. The own-process counter is created lazily on the first request, and
 * that call blocks until the counter exists.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using System;

namespace Ozeki
{
    public abstract class OzCPUInformationProvider_LinuxBase : OzCPUInformationProvider
    {
        private PerformanceCounter _OwnProc;
        private PerformanceCounter _TheCPUCounter;
        private PerformanceCounter _UpTime_Performance;

        public OzCPUInformationProvider_LinuxBase()
        {
            Task.Factory.StartNew(() =>
            {
                _TheCPUCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total", true);
                _UpTime_Performance = new PerformanceCounter("System", "System Up Time");
            });
        }

        public override float GetUtilizationByOwnProc(string procID, string name)
        {
            if (_OwnProc == null)
            {
                Task.Factory.StartNew(() =>
                {
                    _OwnProc = new PerformanceCounter("Process", "% Processor Time", name);
                }).Wait();
            }
            
            // The counter is bound to the name passed on the first call, and later calls reuse it
            // whatever name they pass; procID is not used.
            return _OwnProc.NextValue();
        }

        public override float GetSystemUpTime()
        {
            if (_UpTime_Performance == null) return 0;

            var result = (float) _UpTime_Performance.NextValue();
            
            return result;
        }

        protected override float GetUtilization()
        {
            if (_TheCPUCounter == null) return 0;

            // Rounded to one decimal place, so 37.46 becomes 37.5.
            var result = (float) Math.Round(_TheCPUCounter.NextValue(), 1);

            return result;
        }
    }
}
