/*
 * Keeps the real password only on the server and sends the browser a fixed token in its place.
 * Value stores the text in _myvalue and puts the token, or an empty string, into the model, so the
 * rendered value attribute never holds the password. When the token comes back through SetValue, a
 * key-up action or TryParse, it is recognised and mapped back to the stored value instead of
 * overwriting it.
 */
using System;

namespace Ozeki
{
    [OzA_NiceTypeName("Password")]
    [OzA_SelectableInput(typeof(string))]
    [OzA_Model(typeof(OzGPC_PasswordBox_Model), "PasswordBox")]
    public class OzGPC_PasswordBox : OzGPC_Input<string>
    {
        /// <summary>
        /// Raw placeholder text; the model receives it wrapped as a full attribute.
        /// </summary>
        private string _placeholdervalue;

        private string _myvalue;

        public OzGPC_PasswordBox_Model Model
        {
            get
            {
                return base.Model as OzGPC_PasswordBox_Model;
            }
        }

        /// <summary>
        /// Creates an input box for a password type of input.
        /// </summary>
        public OzGPC_PasswordBox() : this("") { }

        /// <summary>
        /// Creates an input box for a password type of input with the given name and initial value.
        /// </summary>
        /// <param name="name"> Name of the OzGPC_PasswordBox. </param>
        /// <param name="value"> Initial value.</param>
        public OzGPC_PasswordBox(string name, string value = "")
        {
            Name = name;
            Value = value;
            Required = true;
            Class = "TextBox";
            // Initialises the OnKeyUp script, matching the "OnKeyUp" value of "ca" that
            // OnClientActionReceived looks for.
            JS.Script.InitScript(OzScriptType.OnKeyUp, null);
            CustomData = "autocomplete='new-password' ";
        }

        public string Placeholder
        {
            get
            {
                return _placeholdervalue;
            }
            set
            {
                _placeholdervalue = value;
                if (string.IsNullOrEmpty(_placeholdervalue) == false)
                {
                    // For "Enter" the model gets placeholder="Enter"; an empty value removes the
                    // attribute.
                    Model.Placeholder = "placeholder=\"" + _placeholdervalue + "\"";
                }
                else
                {
                    Model.Placeholder = string.Empty;
                }

            }
        }

        public override string Value
        {
            get
            {
                return _myvalue;
            }
            set
            {
                _myvalue = value;
                string val = "";
                if (string.IsNullOrEmpty(_myvalue) == false)
                {
                    // Any non-empty password is shown to the browser as the token; an empty one
                    // renders an empty value.
                    val = "_OzekiProtected_";
                }
                Model.Value = ToHtmlString(val);
            }
        }



        public override void SetValue(object value)
        {
            if (value is string == false)
            {
                return;
            }

            string val = value as string;

            // The token, non-strings and empty strings are ignored, so SetValue cannot clear a
            // stored password.
            if (val == "_OzekiProtected_")
            {
                return;
            }

            if (String.IsNullOrEmpty(val) == false)
            {
                Value = val;
            }
        }

        public void SetFocus(OzHttpResp e)
        {
            e.ExecuteInCurrentResponse("document.getElementById('" + ID + "').focus();");
        }


        public override void OnClientActionReceived(OzHttpRequestParams request)
        {

            if (request.RequestParamList.ContainsKey("ca") && request.RequestParamList["ca"] == "OnKeyUp" && request.RequestParamList.ContainsKey("Text"))
            {
                string text = request.RequestParamList["Text"];
                // An echoed token keeps the stored password, but the change event is still raised.
                if (text != "_OzekiProtected_")
                {
                    Value = text;
                }
                OzAjaxUpdateArgs args = new OzAjaxUpdateArgs(request);

                CallOnInputValueChange(args);
            }
        }

        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            // The token maps back to the stored password, so parsing the rendered value yields the
            // real one; any other text is returned unchanged.
            if (from == "_OzekiProtected_")
            {
                to = _myvalue;
                return true;
            }

            to = from;
            return true;
        }

    }
}
