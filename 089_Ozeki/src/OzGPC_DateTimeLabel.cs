using System;
using System.Globalization;

namespace Ozeki
{
    /// <summary>
    /// A label showing a point in time: its date, its time or both; the full value is the
    /// tooltip.
    /// </summary>
    public class OzGPC_DateTimeLabel : OzGPC_Label
    {
        public DateTime DateTime { get; private set; }

        public OzGPC_DateTimeLabel(DateTime dateTime) : this(dateTime, DateTimeType.DateTime)
        {
        }

        public OzGPC_DateTimeLabel(DateTime dateTime, DateTimeType type)
        {
            DateTime = dateTime;
            Text = Format(dateTime, type);
            Title = dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A length of time, such as a call's talk duration, as hours:minutes:seconds.
        /// </summary>
        public OzGPC_DateTimeLabel(TimeSpan duration)
        {
            Text = duration.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
        }

        public static string Format(DateTime dateTime, DateTimeType type)
        {
            if (dateTime == DateTime.MinValue)
                return "";
            switch (type)
            {
                case DateTimeType.Date:
                    return dateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case DateTimeType.Time:
                    return dateTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                case DateTimeType.DateTimeExact:
                    return dateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                default:
                    return dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
        }
    }
}
