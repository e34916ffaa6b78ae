/*
 * Holds a daily time window, Earliest to Latest, in which communication is allowed; IsValid and
 * ToString use only the hour and minute of each value. The Latest setter moves a window that
 * crosses midnight onto the next day, and the default window runs from midnight to 23:59. IsValid
 * converts the start, the end and the current time to minutes since midnight and tests whether now
 * falls between the first two.
 */
using System;
using System.Linq;

using System.Runtime.Serialization;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name = "OzTimeInterval_Config", Namespace = "Ozeki")]
    public class OzTimeInterval_Config
    {
        [DataMember]
        [OzA_Form("DateTimeEarliest",
                  Type = typeof(OzGPC_DateTimePicker),
                  InitParameters = new object[] { DateTimeType.Time },
                  Label = "Earliest time",
                  Description = "Please specfiy the time interval when communication is allowed:")]
        public DateTime Earliest { get; set; }

        /// <summary>
        /// The Latest setter moves a value earlier than Earliest into the next day, so Earliest must
        /// always be assigned first, as the constructor does.
        /// </summary>
        private DateTime _latest;
        [DataMember]        
        [OzA_Form("DateTimeLatest",
                  Type = typeof(OzGPC_DateTimePicker),
                  InitParameters = new object[] { DateTimeType.Time },
                  Label = "Latest time")]                  
        public DateTime Latest
        {
            get { return _latest; }
            set
            {
                // For example, with Earliest at 22:00 today, setting Latest to 06:00 today stores
                // 06:00 tomorrow.
                if (value < Earliest)
                {
                    value = value.AddDays(1);
                }
                _latest = value;
            }
        }

        public OzTimeInterval_Config()
        {            
            // Subtracting the hour, minute, second and millisecond parts of the current time
            // leaves today's midnight; endOfDay is midnight plus a day minus a minute, 23:59 the
            // same day.
            DateTime midnight = DateTime.Now;
            midnight = midnight.AddHours(-midnight.Hour);
            midnight = midnight.AddMinutes(-midnight.Minute);
            midnight = midnight.AddSeconds(-midnight.Second);
            midnight = midnight.AddMilliseconds(-midnight.Millisecond);
            DateTime endOfDay = midnight + TimeSpan.FromDays(1) - TimeSpan.FromMinutes(1);

            Earliest = midnight;
            Latest = endOfDay;
        }

        public bool IsValid(out int elapsed)
        {
            bool valid = false;
            elapsed = 0;            

            int from = 0;
            int to = 0;
            int now = 0;

            DateTime currentTime = DateTime.Now;
            DateTime reference = this.Earliest;
            DateTime timeout = this.Latest;

            from = 60 * reference.Hour + reference.Minute;
            // An end earlier than the start means the window crosses midnight, so the end is
            // counted on the next day: 22:00 to 06:00 gives from 1320 and to 360 + 1440 = 1800.
            if (reference.Hour > timeout.Hour || (reference.Hour == timeout.Hour && reference.Minute > timeout.Minute))
            {
                to = 60 * timeout.Hour + timeout.Minute + (24 * 60);
            }
            else
            {
                to = 60 * timeout.Hour + timeout.Minute;
            }
            // When the current hour is before the start hour, now is also moved a day on; at 02:30
            // in that window now is 150 + 1440 = 1590, inside 1320 to 1800, so valid is true.
            if (reference.Hour > currentTime.Hour
                || (reference.Hour == currentTime.Hour && reference.Hour > currentTime.Hour))
            {
                now = 60 * currentTime.Hour + currentTime.Minute + (24 * 60);
            }
            else
            {
                now = 60 * currentTime.Hour + currentTime.Minute;
            }

            if (from <= now && now <= to)
            {
                valid = true;
            }

            // elapsed is the start minus now in minutes; in the example above it is 1320 - 1590 =
            // -270.
            elapsed = from - now;
            return valid;
        }

        public override string ToString()
        {
            return "Time invertal: " + Earliest.ToString("HH:mm") + " - " + Latest.ToString("HH:mm");
        }
    }
}
