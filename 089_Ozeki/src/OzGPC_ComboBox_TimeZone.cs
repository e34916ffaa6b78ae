/*
 * Combo box whose options are the host's system time zones, one per TimeZoneInfo, with the display
 * name as option text and the Id as option value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;

namespace Ozeki
{
    public class OzGPC_ComboBox_TimeZone : OzGPC_ComboBox<TimeZoneInfo>
    {
        public OzGPC_ComboBox_TimeZone()
        {
        }
        public OzGPC_ComboBox_TimeZone(string name, string nullOptionName = null) : base(name, nullOptionName)
        {
        }

        /// <summary>
        /// Every system time zone is added, in the order GetSystemTimeZones returns them.
        /// </summary>
        protected override void FillOptions(Expression<Func<TimeZoneInfo, bool>> filter = null)
        {
            foreach (OzGPC_Option option in GetOptions())
            {
                AddOption(option);
            }
        }

        List<OzGPC_Option> GetOptions()
        {
            List<OzGPC_Option> options = new();
            ReadOnlyCollection<TimeZoneInfo> timeZones = TimeZoneInfo.GetSystemTimeZones();
            // A null collection yields an empty list, leaving the combo box with no time zone
            // options.
            if (timeZones == null) { return options; }
            foreach (TimeZoneInfo timeZone in timeZones)
            {
                OzGPC_Option option = new(timeZone.DisplayName, timeZone.Id);
                // The option carries the TimeZoneInfo object itself alongside its Id string.
                option.Object = timeZone;
                options.Add(option);
            }
            return options;
        }
    }
}
