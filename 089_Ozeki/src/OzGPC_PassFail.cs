/*
 * Pass/fail input control: a horizontal pair of buttons whose clicks store "Pass" or "Fail" in a
 * private field and recolor both buttons, green or red for the chosen one and gray for the other.
 * SetValue applies the same coloring from outside. The TryParse overloads hand back the stored
 * value rather than reading the request. The constructor must build the buttons before any
 * SetValue call, because SetValue dereferences them.
 */
using Ozeki.Resources;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    [OzA_SelectableInput(typeof(string))]
    public class OzGPC_PassFail : OzGPC_List, IOzInputCollection, IName
    {
        /// <summary>
        /// Holds only "Pass" or "Fail" once assigned, and stays null until a click or a matching
        /// SetValue.
        /// </summary>
        private string _value;
        private OzGPC_Button bpass;
        private OzGPC_Button bfail;
        public string Name { get; set; }
        public OzGPC_PassFail()
        {
            OzGPC_HiddenInput OzGPC_PassFail_hidden = new OzGPC_HiddenInput("PassFail", "Pass");
            this.Add(OzGPC_PassFail_hidden);

            this.Add(this.createInspectionResultBox_Buttons());
        }

        private OzGPC createInspectionResultBox_Buttons()
        {
            OzGPC_List list = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "3px"
            };

            // Both buttons start colored, green and red, so neither looks chosen until a click or
            // SetValue grays one.
            bpass = new OzGPC_Button("Pass");
            bpass.Class = "OzGreenControlButton" + " OzControlButton";
            bpass.JS.OnClick += Pass_OnClick;

            list.Add(bpass);

            bfail = new OzGPC_Button("Fail");
            bfail.Class = "OzRedControlButton" + " OzControlButton";
            bfail.JS.OnClick += Fail_OnClick;

            list.Add(bfail);

            return list;
        }

        private void Pass_OnClick(object sender, Ozeki.OzAjaxUpdateArgs e)
        {
            this._value = "Pass";

            bpass.Class = "OzGreenControlButton" + " OzControlButton";
            bpass.Refresh();

            bfail.Class = "OzGrayControlButton" + " OzControlButton";
            bfail.Refresh();
        }

        private void Fail_OnClick(object sender, Ozeki.OzAjaxUpdateArgs e)
        {
            this._value = "Fail";

            bpass.Class = "OzGrayControlButton" + " OzControlButton";
            bpass.Refresh();

            bfail.Class = "OzRedControlButton" + " OzControlButton";
            bfail.Refresh();
        }




        public void SetValue(object value)
        {
            // Both are grayed first so that only a matching value colors one. For SetValue("x")
            // after a Pass click, both end gray while _value stays "Pass".
            bpass.Class = "OzGrayControlButton" + " OzControlButton";
            bfail.Class = "OzGrayControlButton" + " OzControlButton";

            if (value != null)
            {
                if (value.ToString() == "Pass")
                {
                    this._value = "Pass";
                    bpass.Class = "OzGreenControlButton" + " OzControlButton";
                }

                if (value.ToString() == "Fail")
                {
                    this._value = "Fail";
                    bfail.Class = "OzRedControlButton" + " OzControlButton";
                }
            }


            // Refresh is called once per button after the classes are settled, the same as in the
            // click handlers.
            bpass.Refresh();
            bfail.Refresh();
        }
        public bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            // Returns the value from the last button click or SetValue and ignores the request; it is
            // null before either, and parsing always succeeds.
            to = _value;
            return true;
        }

        public void SetValue(object item, OzPropertyTreeItem ex)
        {
            // The tree item argument is ignored.
            SetValue(item);
        }

        public bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
        {
            // Same rule as the simpler overload: the last clicked or set value, always successful.
            to = _value;
            return true;
        }

        public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
        {
            // The target object is passed as the value; the dictionary and tree item are not used.
            SetValue(obj);
        }

    }
}
