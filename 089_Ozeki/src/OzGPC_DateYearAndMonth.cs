/*
 * Year-and-month input made of a year text box and a month combo box, laid out horizontally in a
 * list held by the model. The two children are named after the control with _year and _month
 * suffixes. TryParse reads those two posted fields to build a DateTime on the first day of the
 * chosen month, and setting Value pushes year and month back into the children.
 */
using System;

namespace Ozeki
{
    [OzA_NiceTypeName("DateYearAndMonth")]
    [OzA_SelectableInput(typeof(DateTime))]
    [OzA_Model(typeof(OzGPC_DateYearAndMonth_Model), "DateYearAndMonth")]
    public class OzGPC_DateYearAndMonth : OzGPC_Input<DateTime>
    {
        public OzGPC_DateYearAndMonth_Model Model => base.Model as OzGPC_DateYearAndMonth_Model;

        /// <summary>
        /// Gets or sets the value of the year and month gui controls.
        /// </summary>
        public override DateTime Value 
        {
            get => base.Value;
            set
            {
                base.Value = value;
                YearBox.Value = value.Year.ToString();
                // Only year and month are shown; the day and time of the assigned value stay in
                // Value but have no input.
                MonthBox.SetIntValue(value.Month);
            }
        }
        /// <summary>
        /// Gets or sets the name value for the input controls.
        /// </summary>
        public override string Name 
        {
            get => base.Name; 
            set
            {
                base.Name = value;
                // Returns early while the child boxes are not yet built, so the suffixed names are
                // applied only once YearBox exists.
                if (YearBox == null) { return; }
                YearBox.Name = value + "_year";
                MonthBox.Name = value + "_month";                
            }
        }

        public OzGPC_TextBox YearBox;
        public OzGPC_ComboBox_Month MonthBox;

        /// <summary>
        /// The value argument is not used, and both posted fields must be present. A year that
        /// fails int parsing or lies outside DateTime's 1 to 9999 range, such as 0, returns false
        /// with to left null.
        /// </summary>
        public override bool TryParse(OzHttpRequestParams request, object sender, string value, out object to)
        {
            to = null;
            if(!request.RequestParamList.ContainsKey(Name+"_year")
                || !request.RequestParamList.ContainsKey(Name+"_month"))
            {
                return false;
            }
            if (!int.TryParse(request.RequestParamList[Name + "_year"], out int year)){                
                return false;
            }
            if (year < DateTime.MinValue.Year || year > DateTime.MaxValue.Year) { return false; }
            string monthstr = request.RequestParamList[Name + "_month"];
            if (!MonthBox.TryParse(request, sender, monthstr, out object monthto))
            {
                return false;
            }
            // The month number comes from the combo box after its own parse succeeded, and the day
            // is always 1.
            int month= MonthBox.GetIntValue();
            to = new DateTime(year, month, 1);
            return true;
        }

        public override void SetValue(object value)
        {
            if(value is DateTime dt)
            {
                Value = dt;
            }
        }

        public OzGPC_DateYearAndMonth() : base()
        {
            OzGPC_List main = new OzGPC_List();
            main.Orientation = OzListItemType.Horizontal;
            main.CSSUpdate();

            YearBox = new OzGPC_TextBox();
            YearBox.Name = Name + "_year";
            YearBox.CSS.Box.Width = "100px";
            YearBox.CSSUpdate();
            main.Add(YearBox);

            MonthBox = new OzGPC_ComboBox_Month();
            MonthBox.Name = Name + "_month";
            MonthBox.CSS.Box.Width = "40px";
            MonthBox.CSSUpdate();
            main.Add(MonthBox);

            Model.Main= main;
        }

        public override void Dispose()
        {
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                if (IsDisposed) { return; }
                if (Model.Main != null)
                {
                    Model.Main.Dispose();
                    Model.Main = null;
                }
                base.Dispose();
            }
        }
    }
}
