/*
 * Holds a weekly schedule of days on which communication may take place, each day a serialized
 * flag shown as a form checkbox and all set to true by default. IsValid reads the current day from
 * OzDateTime.Now and returns that day's flag, IsCheckedAll tells whether every day is allowed, and
 * ToString lists the allowed days by name.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name = "OzDayInterval_Config", Namespace = "Ozeki")]
    public class OzDayInterval_Config
    {
        [DataMember]
        [OzA_Form("DayMonday", Type = typeof(OzGPC_CheckBox), After = "Monday", Label = "", Description = "Communication can take place on the following days:")]
        public bool Monday { get; set; }

        [DataMember]
        [OzA_Form("DayTuesday", Type = typeof(OzGPC_CheckBox), After = "Tuesday", Label = "")]
        public bool Tuesday { get; set; }

        [DataMember]
        [OzA_Form("DayWednesday", Type = typeof(OzGPC_CheckBox), After = "Wednesday", Label = "")]
        public bool Wednesday { get; set; }

        [DataMember]
        [OzA_Form("DayThursday", Type = typeof(OzGPC_CheckBox), After = "Thursday", Label = "")]
        public bool Thursday { get; set; }

        [DataMember]
        [OzA_Form("DayFriday", Type = typeof(OzGPC_CheckBox), After = "Friday", Label = "")]
        [OzA_List("DayFriday")]
        public bool Friday { get; set; }

        [DataMember]
        [OzA_Form("DaySaturday", Type = typeof(OzGPC_CheckBox), After = "Saturday", Label = "")]
        public bool Saturday { get; set; }

        [DataMember]
        [OzA_Form("DaySunday", Type = typeof(OzGPC_CheckBox), After = "Sunday", Label = "")]
        public bool Sunday { get; set; }

        /// <summary>
        /// Every day starts allowed, so a new schedule blocks nothing until a box is cleared.
        /// </summary>
        public OzDayInterval_Config()
        {
            Monday = true;
            Tuesday = true;
            Wednesday = true;
            Thursday = true;
            Friday = true;
            Saturday = true;
            Sunday = true;
        }

        public bool IsValid()
        {
            DateTime now = OzDateTime.Now;
            // Both arguments come from the same DayOfWeek, so SelectDay reduces to the flag for
            // today; on a Wednesday with Wednesday unchecked, IsValid returns false.
            int currentDay = (int)now.DayOfWeek;
            int dayOfWeek = (int)now.DayOfWeek;
            return SelectDay(dayOfWeek, currentDay);
        }

        private bool SelectDay(int dayOfWeek, int currentDay)
        {
            // These constants follow the System.DayOfWeek numbering, Sunday 0 through Saturday 6;
            // they hide the properties of the same name, which is why the flags are read through
            // this.
            const int Sunday = 0;
            const int Monday = 1;
            const int Tuesday = 2;
            const int Wednesday = 3;
            const int Thursday = 4;
            const int Friday = 5;
            const int Saturday = 6;

            switch (dayOfWeek)
            {
                case Sunday:
                    return this.Sunday && currentDay == Sunday;
                case Monday:
                    return this.Monday && currentDay == Monday;
                case Tuesday:
                    return this.Tuesday && currentDay == Tuesday;
                case Wednesday:
                    return this.Wednesday && currentDay == Wednesday;
                case Thursday:
                    return this.Thursday && currentDay == Thursday;
                case Friday:
                    return this.Friday && currentDay == Friday;
                case Saturday:
                    return this.Saturday && currentDay == Saturday;
                // A number outside 0 to 6 counts as not allowed.
                default:
                    return false;
            }
        }

        public bool IsCheckedAll()
        {
            return Monday && Tuesday && Wednesday && Thursday && Friday && Saturday && Sunday;
        }

        public override string ToString()
        {
            var selectedDay = new List<string>();

            // Walks the DayOfWeek values 0 to 6 and names each checked day; with only Monday and
            // Friday checked the result is "Monday, Friday", and with none checked it is an empty
            // string.
            for (var i = 0; i < 7; i++)
            {
                if (SelectDay(i, i))
                {
                    selectedDay.Add(((DayOfWeek)i).ToString());
                }
            }

            return String.Join(", ", selectedDay);
        }
    }
}
