/*
 * Supplies total utilization, one process's usage and system uptime from Windows performance
 * counters, and leaves identity and clock queries to further subclasses. The system-wide counters
 * are created on a background task started by the constructor. Until that task finishes,
 * GetSystemUpTime and GetUtilization return 0.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using System;

namespace DalraVel
{
    public abstract class OzCPUInformationProvider_DotNet : OzCPUInformationProvider
    {
        private PerformanceCounter _OwnProc;
        private PerformanceCounter _TheCPUCounter;
        private PerformanceCounter _UpTime_Performance;

        public OzCPUInformationProvider_DotNet()
        {
            // The task is not awaited: the constructor returns at once, and both fields stay null
            // until the task has run.
            Task.Factory.StartNew(() =>
            {
                _TheCPUCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total", true);
                _UpTime_Performance = new PerformanceCounter("System", "System Up Time");
            });
        }

        /// <summary>
        /// Creates the per-process counter on the first call only, using name as the instance, and
        /// blocks until it exists. Later calls reuse that counter whatever name they pass.
        /// </summary>
        public override float GetUtilizationByOwnProc(string procID, string name)
        {
            if (_OwnProc == null)
            {
                Task.Factory.StartNew(() =>
                {
                    _OwnProc = new PerformanceCounter("Process", "% Processor Time", name);
                }).Wait();
            }

            // A percentage counter's NextValue compares against the previous sample, so the first
            // reading is typically 0.
            return _OwnProc.NextValue();
        }

        public override float GetSystemUpTime()
        {
            if (_UpTime_Performance == null)
            {
                return 0;
            }
            return _UpTime_Performance.NextValue();
        }

        protected override float GetUtilization()
        {
            if (_TheCPUCounter == null)
            {
                return 0;
            }
            // Rounded to one decimal place; for example, 37.46 becomes 37.5.
            return (float)Math.Round(_TheCPUCounter.NextValue(), 1);
        }
    }
}
