/*
 * Calendar day whose date is typed into a text box, with a YYYY.MM.DD. hint, instead of being
 * shown as a label. Only Day's attributes change; reading and writing still go through the base
 * property.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Calendar day")]
    [DataContract(Namespace = "Ozeki", Name = "OzCalendarDayEditable")]
    [OzA_Icon("ScheduledEnvelope_top_menu.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please tick the checkboxes to specify why is this date special.")]
    public class OzCalendarDayEditable : OzCalendarDay
    {
        #region Day
        [DataMember]
        [OzA_ComboOption]
        [OzA_List("Day")]
        [OzA_Export("DayName", 1)]
        [OzA_NiceTypeName("Date")]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Date", Label = "Date", TabPage = "General", GroupBox = "Date", Type = typeof(OzGPC_TextBox), Below = "Format: YYYY.MM.DD.")]
        public override string Day
        {
            get { return base.Day; }
            set { base.Day = value; }
        }
        #endregion
    }

}
