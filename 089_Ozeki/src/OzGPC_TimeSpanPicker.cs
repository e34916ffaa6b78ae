/*
 * Edits a TimeSpan in a generated form as one whole number plus a unit from seconds to weeks, laid
 * out in a horizontal list as a label, a number box and a unit drop-down. SetValue picks the
 * largest unit that gives a whole number and names both inner controls from the form attribute.
 * TryParse later reads the posted values back by exactly those names, so SetValue or the Name
 * setter must have named the controls before parsing. Dispose releases the three child controls
 * and the list under the shared lock.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Ozeki
{
    [OzA_NiceTypeName("Time span")]
    [OzA_SelectableInput(typeof(System.TimeSpan))]
    [OzA_Model(typeof(OzGPC_TimeSpanPicker_Model), "TimeSpanPicker")]
    public class OzGPC_TimeSpanPicker : OzGPC_Input<System.TimeSpan>
    {
        /// <summary>
        /// Casts the base model with 'as', so this yields null if the base model is some other
        /// type.
        /// </summary>
        public OzGPC_TimeSpanPicker_Model Model
        {
            get
            { return base.Model as OzGPC_TimeSpanPicker_Model; }
        }

        public override string Name
        {
            get => base.Name; 
            // Keeps the child control names in step with this control's name, because TryParse
            // looks the posted fields up by those names; unlike SetValue, no parent prefix is
            // added here.
            set
            {
                base.Name = value;
                if (TimeValue != null)
                    TimeValue.Name = Name + "TimeValue";
                if (TimeUnit != null)
                    TimeUnit.Name = Name + "TimeUnit";
            }
        }

        public OzGPC_List Content
        {
            get { return Model.Content; }
            private set { Model.Content = value; }
        }

        public OzGPC_Label Label
        {
            get;
            private set;
        }

        public OzGPC_NumberPickerDouble TimeValue
        {
            get;
            private set;
        }

        public OzGPC_ComboBox_Enum<OzTimeUnit> TimeUnit
        {
            get;
            private set;
        }

        /// <summary>
        /// The number box accepts only integers from 1 upward and is narrowed to 40px, which
        /// matches TryParse reading the number with int.TryParse.
        /// </summary>
        public OzGPC_TimeSpanPicker()
        {
            Content = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "5px"
            };

            Label = new OzGPC_Label();
            TimeValue = new OzGPC_NumberPickerDouble();
            TimeValue.NumberType = NumberPickerType.Integer;
            this.TimeValue.MinValue = 1d;
            this.TimeValue.CSS.Box.Width = "40px";
            TimeValue.CSSUpdate();
            TimeUnit = new OzGPC_ComboBox_Enum<OzTimeUnit>();
            Content.AddItems(Label, TimeValue, TimeUnit);
        }

        /// <summary>
        /// The numeric values 0 to 4 order the units from smallest to largest; Enum.Parse in
        /// TryParse accepts either the unit name or its number.
        /// </summary>
        public enum OzTimeUnit : System.Byte
        {
            [OzA_NiceTypeName("Seconds")]
            Seconds = 0,
            [OzA_NiceTypeName("Minutes")]
            Minutes = 1,
            [OzA_NiceTypeName("Hours")]
            Hours = 2,
            [OzA_NiceTypeName("Days")]
            Days = 3,
            [OzA_NiceTypeName("Weeks")]
            Weeks = 4
        }

        /// <summary>
        /// Fills the label, names the inner controls, then tests for whole days first, then whole
        /// hours, minutes and finally seconds, so the first unit that gives an integer wins. For
        /// example 90 minutes is 0.0625 days and 1.5 hours, neither whole, so it shows as 90
        /// Minutes; 14 days shows as 2 Weeks and 10 days as 10 Days.
        /// </summary>
        public void SetValue(object item, OzPropertyTreeItem ex)
        {
            Label.DangerousHtml = ex.FormAttr.Label;
            FormatLabel(Label, ex.FormAttr.CSSLabel);
            var labelPrefix = string.Empty;

            // A field nested under a parent gets the parent's form name as a prefix, so the posted
            // keys carry both names.
            if (ex.ParentDescription != null && ex.ParentDescription.FormAttr != null && ex.ParentDescription.FormAttr.Name != null)
            {
                labelPrefix = ex.ParentDescription.FormAttr.Name;
            }

            TimeValue.Name = labelPrefix + ex.FormAttr.Name + "TimeValue";
            TimeUnit.Name = labelPrefix + ex.FormAttr.Name + "TimeUnit";
            if (item is System.TimeSpan)
            {
                Value = (System.TimeSpan)item;

                // Ha egész nap
                if (IsInt(Value.TotalDays))
                {
                    // Ha egész héttel osztható
                    if (Value.TotalDays >= 7)
                    {
                        // Only exact multiples of 7 days become weeks, e.g. 21 days becomes 3
                        // Weeks.
                        if (Value.TotalDays % 7 == 0)
                        {
                            TimeValue.Value = Value.TotalDays / 7;
                            TimeUnit.Value = OzTimeUnit.Weeks;
                        }
                        else
                        {
                            TimeValue.Value = Value.TotalDays;
                            TimeUnit.Value = OzTimeUnit.Days;
                        }
                    }
                    else
                    {
                        // Spans under a week stay in days, and a zero span has 0 whole days, so it
                        // shows as 0 Days.
                        TimeValue.Value = Value.TotalDays;
                        TimeUnit.Value = OzTimeUnit.Days;
                    }
                }
                else if (IsInt(Value.TotalHours))
                {
                    // Akkor óra
                    TimeValue.Value = Value.TotalHours;
                    TimeUnit.Value = OzTimeUnit.Hours;
                }
                else if (IsInt(Value.TotalMinutes))
                {
                    // Ha pedig perc
                    TimeValue.Value = Value.TotalMinutes;
                    TimeUnit.Value = OzTimeUnit.Minutes;
                }
                else
                {
                    TimeValue.Value = Value.TotalSeconds;
                    TimeUnit.Value = OzTimeUnit.Seconds;
                }
            }
            else
            {
                // A null item resets the value to zero through the base setter without touching
                // the inner controls; any other non-TimeSpan item is ignored.
                if (item == null) base.SetValue(System.TimeSpan.Zero);
            }
        }

        /// <summary>
        /// Appends a colon to the label text, applies the CSS string if one is given, forbids
        /// wrapping and sets the class, then returns the same label it was given.
        /// </summary>
        private static OzGPC_Label FormatLabel(OzGPC_Label label, string csslabel, string lclass = "GeneratedLabel TextRight")
        {
            label.Text += ":";

            if (System.String.IsNullOrEmpty(csslabel) == false)
            {
                label.CSS.BuildCSSFromString(csslabel);
            }
            label.CSS.Text.WhiteSpace = TextWhiteSpace.Nowrap;

            label.CSSUpdate();
            label.Class = lclass;

            return label;
        }

        /// <summary>
        /// Succeeds only when both named fields are posted and the number parses as an int; the
        /// unit then selects the TimeSpan factory. Otherwise it returns false and hands obj back
        /// unchanged as the result.
        /// </summary>
        public bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
        {
            string timeValue;
            string timeUnit;
            int timeInt;
            if (from.TryGetValue(TimeValue.Name, out timeValue) && from.TryGetValue(TimeUnit.Name, out timeUnit))
            {
                if (int.TryParse(timeValue, out timeInt))
                {
                    // A string that matches neither a unit name nor a number makes Enum.Parse
                    // throw instead of reaching the false return.
                    var unitValue = (OzTimeUnit)System.Enum.Parse(typeof(OzTimeUnit), timeUnit);
                    switch (unitValue)
                    {
                        case OzTimeUnit.Seconds:
                            to = System.TimeSpan.FromSeconds(timeInt);
                            return true;
                        case OzTimeUnit.Minutes:
                            to = System.TimeSpan.FromMinutes(timeInt);
                            return true;
                        case OzTimeUnit.Hours:
                            to = System.TimeSpan.FromHours(timeInt);
                            return true;
                        case OzTimeUnit.Days:
                            to = System.TimeSpan.FromDays(timeInt);
                            return true;
                        // Weeks are built from days, e.g. 3 Weeks gives 21 days.
                        case OzTimeUnit.Weeks:
                            to = System.TimeSpan.FromDays(7 * timeInt);
                            return true;
                        // Reached only for a numeric unit string outside 0 to 4, which Enum.Parse
                        // accepts; the number is then read as seconds.
                        default:
                            to = System.TimeSpan.FromSeconds(timeInt);
                            return true;
                    }
                }
            }

            to = obj;
            return false;
        }

        public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
        {
            
        }

        /// <summary>
        /// A value counts as whole when its fractional part is within 100 times Double.Epsilon of
        /// zero, a tolerance so small that in practice only an exact integer passes. Math.Abs
        /// covers negative spans, whose remainder is negative.
        /// </summary>
        private bool IsInt(double number)
        {
            return System.Math.Abs(number % 1) <= (System.Double.Epsilon * 100);
        }

        /// <summary>
        /// The second IsDisposed test inside the lock skips the work if another thread finished
        /// disposing first; each child is nulled after Dispose so this method releases it only
        /// once.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                if (Label != null)
                {
                    Label.Dispose();
                    Label = null;
                }

                if (TimeValue != null)
                {
                    TimeValue.Dispose();
                    TimeValue = null;
                }

                if (TimeUnit != null)
                {
                    TimeUnit.Dispose();
                    TimeUnit = null;
                }

                if (Content != null)
                {
                    Content.Dispose();
                    Content = null;
                }

                base.Dispose();
            }
        }
    }
}
