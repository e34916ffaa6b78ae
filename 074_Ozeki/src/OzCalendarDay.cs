/*
 * A calendar date stored in the ozcalendarday table, carrying a list of day type names. In memory
 * the list is DayType; in the daytype column it is a single semicolon-joined string, converted
 * through DayTypeInDB. DayTypeOptions reads the names offered as checkboxes from DayTypeManager,
 * which must be assigned first. The database assigns the integer ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_SQLTable("ozcalendarday", ReadIDFromDatabase = true)]
    [OzA_NiceTypeName("Calendar day")]
    [DataContract(Namespace = "Ozeki", Name = "OzCalendarDay")]
    [OzA_Icon("ScheduledEnvelope_top_menu.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please provide the date, and set the day type.")]
    public class OzCalendarDay : OzManagedItem
    {
        #region ID
        [DataMember(Name = "Id")]
        [OzA_SQLPrimaryColumn("id", DataType = OzDataType.Int, NotNull = true, Constraints = "AUTO_INCREMENT", IncludeInInsert = false)]
        public override string ID
        {
            get
            {
                return base.ID;
            }
            set
            {
                base.ID = value;
            }
        }
        #endregion
        #region Day
        [OzA_SQLColumn("day")]
        [DataMember]
        [OzA_ComboOption]
        [OzA_List("Day")]
        [OzA_Export("Day", 1)]
        [OzA_NiceTypeName("Date")]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Date", Label = "Date", TabPage = "General", GroupBox = "Date", Type = typeof(OzGPC_Label))]
        public virtual string Day { get; set; }
        #endregion

        #region Day type
        [DataMember]
        [OzA_Export("DayType", 2)]
        [OzA_Form("DayType", Label = "Date type", TabPage = "General", GroupBox = "Date type", Type = typeof(OzGPC_CheckboxList_WithOptions), InitParameters = new object[] { "DayTypeOptions" })]
        public List<String> DayType
        {
            get
            {
                // Never returns null: if no list is set, an empty one is created and kept on first
                // read.
                return _dayType ??  (_dayType = new List<String>());
            }
            set
            {
                _dayType = value;
            }
        }
        public List<string> DayTypeOptions()
        {
            // Throws if DayTypeManager has not been assigned. Each option is the Name of one
            // stored day type.
            return DayTypeManager.Select().Query().Select(x => x.Name).ToList();
        }
        [OzA_Export("DayType", 2)]
        [OzA_SQLColumn("daytype")]
        public string DayTypeInDB
        {
            // For example, holiday and weekend become "holiday;weekend", and an empty list becomes
            // an empty string. Names containing ';' would split apart on reload.
            get { return string.Join(";", DayType); }
            set
            {
                // Null or empty column values leave DayType unchanged. Without this, an empty
                // string would split into a list holding one empty name.
                if (String.IsNullOrEmpty(value)) return;
                List<string> list = value.Split(';').ToList();
                DayType = list;
            }
        }
        public OzItemManager<OzCalendarDayType> DayTypeManager;
        public List<String> _dayType;
        #endregion

        #region IsDayType
        public bool IsDayType(string dayTypeName)
        {
            // Exact, case-sensitive match against the stored names.
            if (DayType.Contains(dayTypeName)) return true;
            else return false;
        }
        #endregion
        public OzCalendarDay()
        {
            // Defaults to the current date in yyyy.MM.dd. form, matching the format hint on the
            // editable form.
            Day = OzDateTime.Now.ToString("yyyy.MM.dd.");
        }
        public OzCalendarDay(string date)
        {
            Day = date;
        }

        


    }
}
