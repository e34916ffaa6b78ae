/*
 * Edits a phone number in a text box with a flag icon in front that follows the typed value. Each
 * key-up in the browser posts the box's text back as a client action. PhoneBox_OnKeyUp then stores
 * it as the input value and in Phone, and PhoneFlagAndNumber swaps the flag and rebuilds the
 * tooltip. SetValue takes the same path for values set from server code, and IndexB re-derives the
 * flag source from Phone.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// OzGPC editor type to edit phone number.
    /// </summary>
    [OzA_NiceTypeName("Phone number")]
    [OzA_SelectableInput(typeof(string))]
    [OzA_Model(typeof(OzGPC_PhoneNumberEditor_Model), "PhoneField")]
    public class OzGPC_PhoneNumberEditor : OzGPC_Input<string>
    {
        /// <summary>
        /// Typed view of the base model, the type named in the OzA_Model attribute.
        /// </summary>
        public OzGPC_PhoneNumberEditor_Model Model => base.Model as OzGPC_PhoneNumberEditor_Model;

        private string _phone = string.Empty;

        public string Phone
        {
            get
            {
                return _phone;
            }

            // Keeps the text box's value in step with the stored number whenever the box exists.
            set
            {
                _phone = value;

                if (Model.PhoneBox != null)
                {
                    Model.PhoneBox.Value = _phone;
                }
            }
        }

        public OzGPC_PhoneNumberEditor() : this(string.Empty, "+36 20 555 6666")
        {

        }


        public OzGPC_PhoneNumberEditor(string phone, string placeholder = "+36 20 555 6666")
        {
            Model.PhoneBox = new OzGPC_TextBox(String.Empty, phone);
            _phone = phone ?? string.Empty;
            Model.PhoneBox.Placeholder = placeholder;
            Model.PhoneBox.CSS.Box.MaxWidth = "184px";
            Model.PhoneBox.CSS.Box.Width = "100%";
            Model.PhoneBox.CSSUpdate();

            Model.PhoneBox.JS.Script.InitScript(OzScriptType.OnKeyUp);
            // The keys ca=OnKeyUp and Text must match what PhoneBox_OnKeyUp checks;
            // encodeURIComponent keeps characters such as '+' and '&' from breaking the
            // parameters.
            Model.PhoneBox.JS.Script.OnKeyUp.Function = new OzJSFunction("clientAction(this.id, 'ca=OnKeyUp&Text=' + encodeURIComponent(this.value));");
            Model.PhoneBox.JS.OnKeyUp += PhoneBox_OnKeyUp;

            // Starts with the generic phone icon and an Unknown tooltip until a value arrives.
            Model.PhoneImage = OzGPC_Label_PhoneNumber.CreateImage(string.Format("Flags/{0}.png", "phone"), null);

            this.CSS.Box.Display = BoxDisplay.Block;
            this.CSSUpdate();
        }

        public override void IndexB(OzHttpRequestParams request)
        {
            base.IndexB(request);

            if (Model.PhoneImage == null)
            {
                return;
            }

            // Only the image source is refreshed here; the tooltip is rebuilt only by
            // PhoneFlagAndNumber.
            var country = OzCountryCodeParser.GetCountryCodeAndAreaCodeByPhoneNumber(Phone);

            Model.PhoneImage.Src = string.Format("Flags/{0}.png", country != null ? country.Item1.Alpha2CountryCode : "phone");
        }

        private void PhoneFlagAndNumber(string value)
        {
            // An empty value leaves the current flag and tooltip as they are.
            if(string.IsNullOrEmpty(value))
            {
                return;
            }

            Tuple<OzCountryCode, string> country = null;

            // A value containing a comma or semicolon is not looked up and gets the generic icon
            // with Unknown entries.
            if (value.IndexOfAny(new char[] { ',', ';' }) == -1)
            {
                country = OzCountryCodeParser.GetCountryCodeAndAreaCodeByPhoneNumber(value);
            }

            Model.PhoneImage.Src = string.Format("Flags/{0}.png", country != null ? country.Item1.Alpha2CountryCode : "phone");

            OzGPC_UL ul = new OzGPC_UL(OzGPC_UL.Mode.UL);

            if (country != null)
            {
                ul.AddItem("Continent: " + country.Item1.Continent);

                ul.AddItem("Country: " + country.Item1.Country);

                ul.AddItem("Official languages: " + country.Item1.Language);
            }
            else
            {
                ul.AddItem("Continent: Unknown");

                ul.AddItem("Country: Unknown");

                ul.AddItem("Official languages: Unknown");
            }

            OzGPCEx_ToolTip.AddToolTip(Model.PhoneImage, ul);

            // Pushes the new source and tooltip to the client.
            Model.PhoneImage.Refresh();
        }

        private void PhoneBox_OnKeyUp(object sender, OzAjaxUpdateArgs e)
        {
            // Only key-up actions carrying the typed text are handled; other actions reaching this
            // event are ignored.
            if(e.RequestParameters.ContainsKey("ca") && e.RequestParameters["ca"] == "OnKeyUp"
                && e.RequestParameters.ContainsKey("Text") == true)
            {
                var text = e.RequestParameters["Text"];

                // Value feeds the input base, and Phone mirrors the text back into the box before
                // the flag is updated.
                this.Value = text;
                this.Phone = text;

                this.PhoneFlagAndNumber(text);
            }
        }

        /// <summary>
        /// Sets the name of the textbox in OzGPC_PhoneNumberEditor.
        /// </summary>
        public override string Name
        {
            // Name lives on the inner text box; without the box the getter returns empty and the
            // setter does nothing.
            get
            {
                if (Model.PhoneBox != null)
                {
                    return Model.PhoneBox.Name;
                }

                return string.Empty;
            }

            set
            {
                if (Model.PhoneBox != null)
                {
                    Model.PhoneBox.Name = value;
                }
            }
        }

        /// <summary>
        /// Sets the value of the textbox in OzGPC_PhoneNumberEditor.
        /// </summary>
        /// <param name="value"></param>
        public override void SetValue(object value)
        {
            // Non-string values, null included, are ignored; Phone is read back from Value after
            // base.SetValue, so the box and flag use whatever the base stored.
            var tmp = value as string;

            if (tmp != null)
            {
                base.SetValue(tmp);

                Phone = this.Value;

                PhoneFlagAndNumber(this.Value);
            }
        }

        public override void Dispose()
        {
            if (this.IsDisposed)
            {
                return;
            }

            lock (this.SYNC)
            {
                if (this.IsDisposed)
                {
                    return;
                }

                // The key-up handler is detached before the box is disposed, and both children are
                // nulled before the base dispose runs.
                if (Model.PhoneBox != null)
                {
                    if (Model.PhoneBox.JS != null)
                    {
                        Model.PhoneBox.JS.OnKeyUp -= PhoneBox_OnKeyUp;
                    }
                    Model.PhoneBox.Dispose();
                    Model.PhoneBox = null;
                }

                if (Model.PhoneImage != null)
                {
                    Model.PhoneImage.Dispose();
                    Model.PhoneImage = null;
                }

                base.Dispose();
            }
        }
    }
}
