/*
 * A checkbox component whose bool Value is mirrored into its model's Checked attribute. The
 * constructor wires a change script that posts ca=OnChange with the checked flag.
 * OnClientActionReceived reads that flag, stores it, raises OnChecked or OnUnChecked, then reports
 * an input value change. Check and UnCheck set the state from server code and raise those events
 * only when asked.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// A checkbox. The browser reports a change with the "checked" parameter (true or false).
    /// </summary>
    [OzA_Model(typeof(OzGPC_CheckBox_Model), "CheckBox")]
    public class OzGPC_CheckBox : OzGPC_Input<bool>
    {
        /// <summary>
        /// The cast yields null when the base model is another type, which is why the Value setter
        /// checks for null.
        /// </summary>
        public new OzGPC_CheckBox_Model Model => base.Model as OzGPC_CheckBox_Model;

        public event EventHandler<OzEventArgs<OzHttpRequestParams>> OnChecked;
        public event EventHandler<OzEventArgs<OzHttpRequestParams>> OnUnChecked;

        public OzGPC_CheckBox() : this("", false)
        {
        }

        public OzGPC_CheckBox(bool isChecked) : this("", isChecked)
        {
        }

        public OzGPC_CheckBox(string name, bool isChecked = false)
        {
            Name = name;
            // Goes through the Value setter, so the model's checked attribute matches from the
            // start.
            Checked = isChecked;
            Class = "CheckBox";
            // The browser sends this.checked as "true" or "false", which OnClientActionReceived
            // parses.
            JS.Script.InitScript(OzScriptType.OnChange, "clientAction(this.id, 'ca=OnChange&checked=' + this.checked);");
        }

        public override bool Value
        {
            get { return base.Value; }
            set
            {
                base.Value = value;
                if (Model != null)
                {
                    // The model attribute is "checked" when ticked and null when not. The input's
                    // value stays "true", which TryParse reads as ticked.
                    Model.Checked = value ? "checked" : null;
                    Model.Value = "true";
                }
            }
        }

        public bool Checked
        {
            get { return Value; }
            set { Value = value; }
        }

        /// <summary>
        /// Ticks the box; with eventRaise the OnChecked handlers run too.
        /// </summary>
        public void Check(bool eventRaise = false, OzHttpRequestParams request = null)
        {
            Checked = true;
            if (eventRaise)
                CallOnChecked(request);
        }

        public void UnCheck(bool eventRaise = false, OzHttpRequestParams request = null)
        {
            Checked = false;
            if (eventRaise)
                CallOnUnChecked(request);
        }

        protected virtual void CallOnChecked(OzHttpRequestParams request)
        {
            OnChecked?.Invoke(this, new OzEventArgs<OzHttpRequestParams>(request));
        }

        protected virtual void CallOnUnChecked(OzHttpRequestParams request)
        {
            OnUnChecked?.Invoke(this, new OzEventArgs<OzHttpRequestParams>(request));
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            // Only a request carrying a checked parameter is handled here; any other request goes
            // to the base handler.
            if (request?.RequestParamList != null && request.RequestParamList.TryGetValue("checked", out string value))
            {
                // Accepts "true" in any case, or "on" or "1" exactly; anything else unticks. For
                // example "TRUE" ticks, while "On" and "false" untick.
                bool isChecked = string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) || value == "on" || value == "1";
                Checked = isChecked;
                if (isChecked)
                    CallOnChecked(request);
                else
                    CallOnUnChecked(request);
                // Runs after the checked or unchecked event, so change listeners see the new
                // state.
                CallOnInputValueChange(new OzAjaxUpdateArgs(request));
                return;
            }
            base.OnClientActionReceived(request);
        }

        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            // Always succeeds, and null or any other text gives false. Unlike
            // OnClientActionReceived, the comparisons here are case-sensitive: "True" gives true
            // and "TRUE" gives false.
            to = from == "true" || from == "on" || from == "1" || string.Equals(from, "True");
            return true;
        }

        public override string ToString()
        {
            return Name + ": " + Checked;
        }
    }
}
