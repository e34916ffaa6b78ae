/*
 * Edits a TimeSpan as a whole number plus a unit (milliseconds, seconds or minutes), shown in one
 * horizontal list after a label. SetValue fills the form by picking the largest unit that holds
 * the span as a whole number, and it names both child inputs from the parent and field names.
 * TryParse reads the posted form back by those same child names, so the names set by SetValue or
 * the Name setter must match what was rendered. Dispose releases the children under the SYNC lock
 * before the base control.
 */
using System;
using System.Collections.Generic;
using Ozeki.Gui.Controls;

namespace Ozeki
{
    /// <summary>
    /// Time picker Input with LabelText, NumberPicker for the value and a ComboBox for unit selection (milliseconds, seconds or minutes).
    /// </summary>
    [OzA_Model(typeof(OzGPC_TimeSpanPicker_Model), "ShortTimePicker")]
    public class OzGPC_ShortTimePicker : OzGPC_Input<TimeSpan>, IInput<TimeSpan>, IOzInputCollection
    {
        /// <summary>
        /// Backed by byte values; TryParse gets the unit through Enum.Parse, so a posted unit may
        /// be a member name or its number.
        /// </summary>
        public enum OzTimeUnit : byte
        {
            [OzA_NiceTypeName("Milliseconds")]
            Milliseconds = 0,
            [OzA_NiceTypeName("Seconds")]
            Seconds = 1,
            [OzA_NiceTypeName("Minutes")]
            Minutes = 2
        }

        /// <summary>
        /// Gets the model of the control.
        /// </summary>
        new public OzGPC_TimeSpanPicker_Model Model => base.Model as OzGPC_TimeSpanPicker_Model;

        /// <summary>
        /// Gets or sets the Name.
        /// </summary>
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;

                // The children are null after Dispose, so renaming then only updates the base
                // name.
                if (TimeValue is not null)
                {
                    TimeValue.Name = Name + "TimeValue";
                }
                if (TimeUnit is not null)
                {
                    TimeUnit.Name = Name + "TimeUnit";
                }
            }
        }

        /// <summary>
        /// Gets the OzUI item.
        /// </summary>
        public OzGPC_List Content
        {
            // Stored on the model rather than in a field, so Model must already exist when the
            // constructor assigns it.
            get { return Model.Content; }
            private set { Model.Content = value; }
        }

        /// <summary>
        /// Gets Label of the editable property.
        /// </summary>
        public OzGPC_Label Label { get; private set; }

        /// <summary>
        /// Gets NumberPicker of the time value.
        /// </summary>
        public OzGPC_NumberPickerDouble TimeValue { get; private set; }

        /// <summary>
        /// Gets OzTimeUnit ComboBox of the editable property.
        /// </summary>
        public OzGPC_ComboBox_Enum<OzTimeUnit> TimeUnit { get; private set; }

        /// <summary>
        /// Initializes a new instance of the OzGPC_ShortTimePicker class.
        /// </summary>
        public OzGPC_ShortTimePicker()
        {
            Content = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "5px"
            };
            Label = new OzGPC_Label();
            TimeValue = new OzGPC_NumberPickerDouble();
            TimeValue.NumberType = NumberPickerType.Integer; // since we only set ints in .SetValue
            // A minimum of zero means negative spans cannot be entered.
            TimeValue.MinValue = 0;
            TimeValue.CSS.Box.Width = "40px";
            TimeValue.CSSUpdate();

            TimeUnit = new OzGPC_ComboBox_Enum<OzTimeUnit>();

            Content.AddItems(Label, TimeValue, TimeUnit);
        }

        /// <summary>
        /// Sets the displayed value of the InputPanel.
        /// </summary>
        public void SetValue(object item, OzPropertyTreeItem ex)
        {
            Label.DangerousHtml = ex.FormAttr.Label;
            // FormatLabel appends a colon to the label, forbids wrapping and applies any CSS given
            // for the label.
            FormatLabel(Label, ex.FormAttr.CSSLabel);

            string name = string.Empty;
            // A parent name, when present, is prefixed so nested fields post distinct keys; any
            // missing link leaves the prefix empty.
            if (ex.ParentDescription != null && ex.ParentDescription.FormAttr != null && ex.ParentDescription.FormAttr.Name != null)
            {
                name = ex.ParentDescription.FormAttr.Name;
            }
            TimeValue.Name = name + ex.FormAttr.Name + "TimeValue";
            TimeUnit.Name = name + ex.FormAttr.Name + "TimeUnit";

            if (item is TimeSpan)
            {
                Value = (TimeSpan)item;
                // Tries minutes, then seconds, then milliseconds: 2 min shows "2 Minutes", 90 s
                // gives TotalMinutes 1.5 so it shows "90 Seconds", and 1500 ms gives TotalSeconds
                // 1.5 so it shows "1500 Milliseconds". A zero span shows "0 Minutes".
                if (IsInt(Value.TotalMinutes))
                {
                    TimeValue.Value = Value.TotalMinutes;
                    TimeUnit.Value = OzTimeUnit.Minutes;
                }
                else if (IsInt(Value.TotalSeconds))
                {
                    TimeValue.Value = Value.TotalSeconds;
                    TimeUnit.Value = OzTimeUnit.Seconds;
                }
                else
                {
                    TimeValue.Value = Value.TotalMilliseconds;
                    TimeUnit.Value = OzTimeUnit.Milliseconds;
                }
            }
            else if (item == null)
            {
                // Only the base value is reset here; the number and unit pickers keep whatever
                // they held.
                base.SetValue(TimeSpan.Zero);
            }
        }

        private static OzGPC_Label FormatLabel(OzGPC_Label label, string csslabel, string lclass = "GeneratedLabel TextRight")
        {
            label.Text += ":";
            if (!string.IsNullOrEmpty(csslabel))
            {
                label.CSS.BuildCSSFromString(csslabel);
            }
            label.CSS.Text.WhiteSpace = TextWhiteSpace.Nowrap;
            label.CSSUpdate();
            label.Class = lclass;
            return label;
        }

        /// <summary>
        /// Called during parsing static methods in the base class.
        /// </summary>
        public bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
        {
            string stringValue, stringUnit;
            // Both keys must be present and the number must parse as an int; a posted "1.5" fails,
            // leaving the original object in to and returning false.
            if (from.TryGetValue(TimeValue.Name, out stringValue) && from.TryGetValue(TimeUnit.Name, out stringUnit) && int.TryParse(stringValue, out int intValue))
            {
                // Enum.Parse accepts a member name such as "Seconds" or a numeric string such as
                // "1".
                switch (Enum.Parse(typeof(OzTimeUnit), stringUnit))
                {
                    case OzTimeUnit.Milliseconds:
                        to = TimeSpan.FromMilliseconds(intValue);
                        return true;
                    case OzTimeUnit.Seconds:
                        to = TimeSpan.FromSeconds(intValue);
                        return true;
                    case OzTimeUnit.Minutes:
                        to = TimeSpan.FromMinutes(intValue);
                        return true;
                    default:
                        // Reached by a numeric unit with no member, for example "7", which is then
                        // read as seconds.
                        to = TimeSpan.FromSeconds(intValue);
                        return true;
                }
            }
            else
            {
                to = obj;
                return false;
            }
        }

        /// <summary>
        /// Required by IOzInputCollection, currently does nothing.
        /// </summary>
        public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
        {
        }

        /// <summary>
        /// True when the fractional part's magnitude is within the threshold; Math.Abs is needed
        /// because % keeps the sign of a negative dividend.
        /// </summary>
        private bool IsInt(double number) => Math.Abs(number % 1) <= 4.94e-322;

        /// <summary>
        /// Disposes the object, child items and all resources. Also terminates all links between the parents and inner items.
        /// </summary>
        public override void Dispose()
        {
            // Cheap exit without taking the lock; the check is repeated inside in case another
            // thread finished disposing meanwhile.
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                // Each child is disposed and then nulled, so the Name setter and a second Dispose
                // see no stale references.
                if (Label is not null)
                {
                    Label.Dispose();
                    Label = null;
                }
                if (TimeValue is not null)
                {
                    TimeValue.Dispose();
                    TimeValue = null;
                }
                if (TimeUnit is not null)
                {
                    TimeUnit.Dispose();
                    TimeUnit = null;
                }
                if (Content is not null)
                {
                    Content.Dispose();
                    Content = null;
                }

                // The base is disposed last, after every child it contains has been released.
                base.Dispose();
            }
        }
    }
}
