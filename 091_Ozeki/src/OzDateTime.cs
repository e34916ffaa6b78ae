/*
 * Provides a process-wide cached clock plus date helpers. Update refreshes local time, UTC time,
 * their string forms and both Unix-second counts at most once every UPDATE_INTERVAL milliseconds.
 * The Now-style getters call Update before reading the cached fields. The other static methods are
 * stateless conversions between DateTime, Unix seconds, MySQL-style strings, email date headers
 * and Monday-to-Sunday week numbers, all measured from the epoch field set in the static
 * constructor.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
namespace Ozeki
{
    public static class OzDateTime
    {
        private static Object syncObj;
        private static DateTime dateTime;
        private static DateTime utcNow;
        private static volatile string dateTimeString;

        /// <summary>
        /// Refresh period in milliseconds. Cached values can lag the real clock by up to about this
        /// much.
        /// </summary>
        private const int UPDATE_INTERVAL = 800;
        private static volatile int lastUpdate;
        private static volatile int totalSeconds;
        private static volatile int totalSecondsUtc;

        public const string MySQLFormat = "yyyy-MM-dd HH:mm:ss";
        public const string MySQLFormatShort = "yy-MM-dd HH:mm";
        private static volatile string dateTimeMySQLString;

        static OzDateTime()
        {
            syncObj = new object();
            lastUpdate = Environment.TickCount;

            // Must be set before Update runs, because Update computes Unix seconds through
            // DateTimeToUnix, which subtracts epoch.
            epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);

            // Backdating by more than UPDATE_INTERVAL makes the first Update treat the cache as
            // stale and fill every field.
            lastUpdate = Environment.TickCount - UPDATE_INTERVAL - 1;
            Update();
        }

        public static int LastUpdate
        {
            get { return lastUpdate; }
        }

        private static void Update()
        {
            int currentTickCount = Environment.TickCount;
            // Only a difference from 0 to UPDATE_INTERVAL counts as fresh. Any negative difference
            // also forces a refresh.
            if (currentTickCount - lastUpdate <= UPDATE_INTERVAL && currentTickCount - lastUpdate >= 0)
                return;

            lock (syncObj)
            {
                // Checked again under the lock so that threads queued behind a refresh return
                // without repeating it.
                if (currentTickCount - lastUpdate <= UPDATE_INTERVAL && currentTickCount - lastUpdate >= 0)
                    return;

                lastUpdate = currentTickCount;

                dateTime = DateTime.Now;
                utcNow = DateTime.UtcNow;

                // The invariant culture gives a fixed month/day/year layout whatever the machine's
                // regional settings.
                dateTimeString = dateTime.ToString(CultureInfo.InvariantCulture);
                dateTimeMySQLString = dateTime.ToString(MySQLFormat);

                // Subtracting DateTimes ignores Kind, so totalSeconds counts local wall-clock
                // seconds and differs from totalSecondsUtc by the UTC offset.
                totalSeconds = (int)DateTimeToUnix(DateTime.Now);
                totalSecondsUtc = (int)DateTimeToUnix(DateTime.UtcNow);
            }
        }

        public static DateTime UtcNow
        {
            get
            {
                Update();
                return utcNow;
            }
        }


        public static DateTime Now
        {
            get
            {
                Update();
                return dateTime;
            }
        }

        public static string NowString
        {
            get
            {
                Update();
                return dateTimeString;
            }
        }

        /// <summary>
        /// Offset of local time from UTC at the cached current time, so it follows daylight-saving
        /// changes.
        /// </summary>
        public static TimeSpan UtcTimeZoneOffset
        {
            get {
                TimeZoneInfo tz = TimeZoneInfo.Local;
                return tz.GetUtcOffset(OzDateTime.Now);
            }
        }


        public static long UnixNow
        {
            get
            {
                Update();
                return totalSeconds;
            }
        }

        public static long UnixNowUtc
        {
            get
            {
                Update();
                return totalSecondsUtc;
            }
        }

        public static string NowStringAsFileName
        {
            get
            {
                Update();
                // The pattern matches space, '.', '/' and backslash, because '.-/' is a range, so
                // hyphens survive. After the colon replacement, yyyy-MM-dd HH:mm:ss becomes
                // yyyy-MM-dd_HH-mm-ss.
                string s = Regex.Replace(dateTimeMySQLString, @"[ .-/\\]", "_");
                s = s.Replace(":", "-");
                return s;
            }
        }

        /// <summary>
        /// Rounds up to a multiple of d counted from tick zero. Adding d.Ticks - 1 before integer
        /// division turns 10:07 with a 15-minute d into 10:15, while exactly 10:15 stays unchanged.
        /// Kind is kept.
        /// </summary>
        public static DateTime RoundUp(DateTime dt, TimeSpan d)
        {
            return new DateTime((dt.Ticks + d.Ticks - 1) / d.Ticks * d.Ticks, dt.Kind);
        }

        /// <summary>
        /// Reads a string as UTC and returns it in local time. Unparseable input yields the current
        /// local time, and DateTime.MinValue passes through unconverted.
        /// </summary>
        public static DateTime FromUtcString(string str)
        {
            DateTime dateTimeTemp;
            if (!DateTime.TryParse(str, out dateTimeTemp))
                return DateTime.Now;
            if (dateTimeTemp == DateTime.MinValue)
                return DateTime.MinValue;

            dateTimeTemp = DateTime.SpecifyKind(dateTimeTemp, DateTimeKind.Utc);
            return dateTimeTemp.ToLocalTime();
        }

        /// <summary>
        /// Converts to a UTC, MySQL compatible string
        /// </summary>
        public static string ToUtcString(DateTime dt)
        {
            // MinValue is formatted as it is, so time-zone conversion cannot shift it.
            if (dt == DateTime.MinValue)
                return dt.ToString(MySQLFormat);
            else
                return dt.ToUniversalTime().ToString(MySQLFormat);
        }


        /// <summary>
        /// Monday-first numbering: Monday is 1 and Sunday is 7. The final 0 is only reached for
        /// values outside DayOfWeek.
        /// </summary>
        public static int DayNumber(DateTime today)
        {
            DayOfWeek dw = today.DayOfWeek;
            if (dw == DayOfWeek.Sunday)
                return 7;
            else if (dw == DayOfWeek.Saturday)
                return 6;
            else if (dw == DayOfWeek.Friday)
                return 5;
            else if (dw == DayOfWeek.Thursday)
                return 4;
            else if (dw == DayOfWeek.Wednesday)
                return 3;
            else if (dw == DayOfWeek.Tuesday)
                return 2;
            else if (dw == DayOfWeek.Monday)
                return 1;

            return 0;
        }

        public static string DayString(int dayNumber)
        {
            // Accepts both numbering schemes, so 0 and 7 each mean Sunday. Any other value gives
            // an empty string.
            switch (dayNumber)
            {
                case 0: return "Sunday";
                case 1: return "Monday";
                case 2: return "Tuesday";
                case 3: return "Wednesday";
                case 4: return "Thursday";
                case 5: return "Friday";
                case 6: return "Saturday";
                case 7: return "Sunday";
                default: return "";
            }
        }

        public static DateTime MondayOfThisWeek(DateTime today)
        {
            int dayNumber = DayNumber(today);
            // Steps back dayNumber - 1 days and drops the time. A Wednesday (3) goes back 2 days,
            // and a Sunday (7) goes back 6 days to the Monday before it.
            DateTime date = today.AddDays(-1 * (dayNumber - 1));
            return new DateTime(date.Year, date.Month, date.Day);
        }

        public static DateTime SundayOfThisWeek(DateTime today)
        {
            int dayNumber = DayNumber(today);
            // Steps forward to day 7 and clears the time: Wednesday moves 4 days ahead and Sunday
            // stays.
            DateTime date = today.AddDays(7 - dayNumber);
            return new DateTime(date.Year, date.Month, date.Day);
        }

        /// <summary>
        /// Dates share a week when they share a Monday, so weeks run Monday to Sunday.
        /// </summary>
        public static bool IsSameWeek(DateTime date1, DateTime date2)
        {
            DateTime mondayThisWeek = OzDateTime.MondayOfThisWeek(date1);
            DateTime mondayPrevWeek = OzDateTime.MondayOfThisWeek(date2);
            if (mondayThisWeek == mondayPrevWeek)
                return true;

            return false;
        }

        public static String ToEmailDate(DateTime dateTime)
        {
            DateTimeOffset offset = new DateTimeOffset(dateTime);

            // Email-header style date. The colon is removed from the zzz offset, so +02:00 becomes
            // +0200. A UTC-kind input gives +0000, and other kinds use the local zone.
            return offset.ToString("ddd, dd MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture) + offset.ToString("zzz", CultureInfo.InvariantCulture).Replace(":", "");
        }

        /// <summary>
        /// DateTime in MySQL format.
        /// </summary>
        public static string NowMySQLString
        {
            get
            {
                Update();
                return dateTimeMySQLString;
            }
        }

        public static string TodayMySQLString
        {
            get
            {
                Update();
                return dateTime.ToString("yyyy-MM-dd");
            }
        }

        public static string UtcNowMySQLString
        {
            get
            {
                Update();
                return utcNow.ToString(MySQLFormat);
            }
        }

        public const string MySQLFormatExact = "yyyy-MM-dd HH:mm:ss.fff";

        public static DateTime epoch;

        /// <summary>
        /// On parse failure, dt is set to the cached current local time and false is returned.
        /// </summary>
        public static bool UnixToDateTime(string unixt, out DateTime dt)
        {
            double x;
            if (!Double.TryParse(unixt, out x))
            {
                dt = OzDateTime.Now;
                return false;
            }

            dt = UnixToDateTime(x);

            return true;
        }

        public static DateTime UnixToDateTime(double unixt)
        {
            // Fractional seconds are kept because AddSeconds takes a double. The result has the
            // same Unspecified kind as epoch.
            return epoch.AddSeconds(unixt);
        }

        public static long DateTimeToUnix(DateTime dt)
        {
            // The cast truncates toward zero, and dates before 1970 give negative values.
            return (long)((dt - epoch).TotalSeconds);
        }
    }
}
