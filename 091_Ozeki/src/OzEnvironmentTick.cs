/*
 * Gives the distance between two signed tick readings. A negative first reading with a positive
 * second one is measured as a wrap of a 32-bit counter.
 */
using System;

namespace Ozeki
{
    public static class OzEnvironmentTick
    {
        public static long GetInterval(long tick1, long tick2)
        {
            if (tick1 > 0 && tick2 > 0)
                return Math.Abs(tick1 - tick2);
            if (tick1 < 0 && tick2 < 0)
                return Math.Abs(tick2 - tick1);
            if (tick1 > 0 && tick2 < 0)
                return Math.Abs(tick1 - tick2); 
            // Example: tick1 = -2147483000 and tick2 = 2147483000 give a = 648 and b = 647, so the
            // result is 1295.
            if (tick1 < 0 && tick2 > 0)
            {
                long a = Math.Abs(int.MinValue - tick1);
                long b = int.MaxValue - tick2;
                return a + b;
            }

            // A zero reading yields the absolute value of the other one, so two zeros give 0.
            if (tick1 == 0)
                return Math.Abs(tick2);
            if (tick2 == 0)
                return Math.Abs(tick1);
                
            return 0;
        }
    }
}
