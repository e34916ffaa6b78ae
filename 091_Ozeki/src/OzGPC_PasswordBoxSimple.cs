/*
 * Pairs a password box with an eye image inside a list, the eye's click calling
 * peekChangeSimplePassword with the box's element ID. Name, Value, placeholder, SetValue and
 * TryParse all pass through to the inner OzGPC_PasswordBox, and its change event is re-raised from
 * this wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_PasswordBoxSimple : OzGPC_List, IInput<string>
    {
        public OzGPC_PasswordBox PassBox { get; private set; }

        public string Name
        {
            get { return PassBox.Name; }
            set { PassBox.Name = value; }
        }

        public string InputID
        {
            get { return PassBox.ID; }
            set
            {
                PassBox.ID = value;
                // Nothing to update while _eye has not been created yet.
                if (_eye == null)
                {
                    return;
                }

                // The eye's click handler holds the ID as text, so it is rebuilt whenever the ID
                // is changed through this property.
                _eye.JS.Script.OnClick.Function = new OzJSFunction("peekChangeSimplePassword('" + PassBox.ID + "');");
            }
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> head = base.HeadElements();
            head.Add(new OzHtmlHead_CSS("PasswordBoxSimple.css"));
            head.Add(new OzHtmlHead_Script("PasswordBoxSimple.js"));
            return head;
        }

        public string PlaceHolder
        {
            get { return PassBox.Placeholder; }
            set { PassBox.Placeholder = value; }
        }

        public string Value
        {
            get { return PassBox.Value; }
            set { PassBox.Value = value; }
        }

        public event EventHandler<OzAjaxUpdateArgs_WithItemT<string>> OnInputValueChanged;

        public void SetValue(object value)
        {
            if (value is string == false)
            {
                return;
            }

            string val = value as string;

            if (val == "_OzekiProtected_")
            {
                return;
            }

            // Filters the token, non-strings and empty strings the same way the inner box does, so
            // neither can clear the stored password.
            if (String.IsNullOrEmpty(val) == false)
            {
                PassBox.SetValue(value);
            }
        }

        private OzGPC_Image _eye;
        public bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            return PassBox.TryParse(request, sender, from, out to);
        }

        public OzGPC_PasswordBoxSimple()
        {
            Orientation = OzListItemType.Horizontal_Stretched;
            ItemDistance = "2px";
            PassBox = new OzGPC_PasswordBox();
            // Re-raises the inner box's change with this wrapper as sender, so subscribers see the
            // composite control.
            PassBox.OnInputValueChanged += (s, e) => OnInputValueChanged?.Invoke(this, e);
            _eye = new OzGPC_Image("SMSWall_show.svg");
            _eye.Class = "PasswordBoxSimpleInfos";
            _eye.JS.Script.InitScript(OzScriptType.OnClick, null);
            // Uses the box's ID at construction time; changing the ID later only updates this
            // handler when done through InputID.
            _eye.JS.Script.OnClick.Function = new OzJSFunction("peekChangeSimplePassword('" + PassBox.ID + "');");
            AddItems(PassBox, _eye);
        }

        /// <summary>
        /// A call with no arguments binds to the parameterless constructor, so this one only runs
        /// when a placeholder is passed.
        /// </summary>
        public OzGPC_PasswordBoxSimple(string placeholder = "") : this()
        {
            PassBox.Placeholder = placeholder;
        }


    }
}
