/*
 * A named calendar day type, such as a holiday, stored in the ozcalendardaytype table with a
 * colour and an explanation. The colour is edited as an OzColor but stored in the color column as
 * one integer through ColorString. Calendar days refer to these types by Name and compare names
 * exactly. Renaming a type therefore leaves days that stored the old name unmatched by IsDayType.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_SQLTable("ozcalendardaytype", ReadIDFromDatabase = true)]
    [OzA_NiceTypeName("Calendar day type")]
    [DataContract(Namespace = "Ozeki", Name = "OzCalendarDayType")]
    [OzA_Icon("ScheduledEnvelope_top_menu.svg")]
    [OzA_FormHeader(DescriptionLabel = "Create calendar day types, such as holiday, workday, etc. You can add individual colors, so you can easily make difference between your calendar days. Go to the 'Calendar' to use it.")]
    public class OzCalendarDayType : OzManagedItemWithName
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

        #region Name
        [OzA_SQLColumn("name")]
        [OzA_Export("DayName", 1)]
        [OzA_NiceTypeName("Name")]
        [OzA_Form("Day", Label = "Day", TabPage = "General", GroupBox = "Day")]
        [OzA_List("Day")]
        [DataMember]
        [OzA_ComboOption]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        public override string Name
        { 
            get { return base.Name; }
            set { base.Name = value; }
        }
        #endregion
        #region Color
        [DataMember]
        [OzA_Form("Color", Type = typeof(OzGPC_ColorPicker), CSSStyle = "width: 30px;", GroupBox = "Day", TabPage = "General", Description = "")]
        public OzColor Color { get; set; }

        [OzA_SQLColumn("color")]
        [OzA_Export("DayColor", 2)]
        public int ColorString
        {
            get
            {
                // Packs the colour into a single integer with ToArgb; the setter unpacks it again
                // with FromArgb, so the column holds one number.
                return Color.ToArgb();
            }
            set
            {
                Color = OzColor.FromArgb(value);
            }
        }
        #endregion

        #region Explanation
        [OzA_SQLColumn("explanation")]
        [OzA_Export("Explanation", 3)]
        [DataMember]
        [OzA_Form("Explanation", Type = typeof(OzGPC_TextArea_2Lines), GroupBox = "Explanation", TabPage = "General", Label = "Explanation", LabelPosition = OzA.LabelPosition.Before, Description = "")]
        public string Explanation { get; set; }
        #endregion

        #region ToString
        public override string ToString()
        {
            // Gives an empty string instead of null when no name has been set.
            return Name ?? "";
        }
        #endregion

        #region CreateName
        public override string CreateName(Type t)
        {
            // Overrides the base name generation to give an empty string for any type passed in.
            return "";
        }
        #endregion
        public OzCalendarDayType()
        {
            // A day type created without arguments is yellow until a colour is chosen.
            Color = OzColor.Yellow;
        }
        public OzCalendarDayType(string name, OzColor color)
        {
            Name = name;
            Color = color;
        }
        public OzCalendarDayType(string name, OzColor color, string explanation)
        {
            Name = name;
            Color = color;
            Explanation = explanation;
        }
    }
}
