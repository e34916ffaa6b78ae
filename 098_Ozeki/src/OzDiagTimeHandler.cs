/*
 * Shared switch and registry for OzDiagTime timers. Enabled starts false, so timers record nothing
 * until it is set to true.
 */
using System.Collections.Concurrent;

namespace Ozeki
{
    public static class OzDiagTimeHandler
    {
        public static long Accurate { get; private set; }

        public static System.Collections.Concurrent.ConcurrentDictionary<string, OzDiagTime> DiagTimes { get; private set; }

        public static bool Enabled { get; set; }

        static OzDiagTimeHandler()
        {
            long ticksPerSecond = System.Diagnostics.Stopwatch.Frequency;
            // Nanoseconds per stopwatch tick, by integer division; a 10,000,000 Hz frequency gives
            // 100.
            Accurate = 1000000000 / ticksPerSecond;

            DiagTimes = new ConcurrentDictionary<string, OzDiagTime>();

            Enabled = false;

            return;
        }
    }
}
