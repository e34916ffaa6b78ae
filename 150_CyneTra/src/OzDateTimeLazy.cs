using System;
using System.Globalization;

namespace CyneTra
{
    /// <summary>
    /// The current time for time stamps, read from the clock at most once every 10 ms, so
    /// frequent callers (e.g. the logger) do not query it on every call.
    /// </summary>
    public static class OzDateTimeLazy
    {
        private static DateTime now = DateTime.Now;
        private static int tick = Environment.TickCount;
        private static string nowString;

        public static DateTime Now
        {
            get
            {
                int t = Environment.TickCount;
                if (t - tick >= 10 || t < tick)
                {
                    now = DateTime.Now;
                    tick = t;
                    nowString = null;
                }
                return now;
            }
        }

        /// <summary>
        /// Now as "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public static string NowString
        {
            get
            {
                DateTime n = Now;
                string s = nowString;
                if (s == null)
                    nowString = s = n.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                return s;
            }
        }
    }
}
