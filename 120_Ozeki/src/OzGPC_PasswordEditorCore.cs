/*
 * Builds a password field with a confirmation field, validity icons, a policy tooltip and a hidden
 * box that carries the RSA public key. Client scripts validate both fields against the serialized
 * policy, using component IDs baked into the calls. The submit script also receives the challenge
 * string, the hashing flag and the ID of the key box. When the page is rendered, IndexB puts the
 * public key into the hidden box. When it is posted, TryParse decrypts the submitted text with the
 * same key pair into Value.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// A password box that also loads the password-editor script and MD5.js into the page head.
    /// </summary>
    public class OzGPC_PasswordBoxInput : OzGPC_PasswordBox
    {
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> list=base.HeadElements();
            list.Add(new OzHtmlHead_Script("PasswordEditor.js"));
            list.Add(new OzHtmlHead_Script("MD5.js"));
            return list;
        }
    }

    public class OzGPC_PasswordEditor : OzGPC_Form, IInput<string>
    {
        private const string CheckImg = "Login/Images/check.png";
        private const string XmarkImg = "Login/Images/xmark.png";

        /// <summary>
        /// Sent to the client submit script as text, "True" or "False", through bool.ToString().
        /// </summary>
        private bool _isHashing;

        internal OzGPC_PasswordBoxInput PassBox{get;set;}

        private OzPasswordPolicy _policy;
        /// <summary>
        /// Passed unchanged to SubmitPasswordInput on the client.
        /// </summary>
        private string _challangeString = "fer13ike";

        private OzRSAKeys? _rsaKeyPairGenerated;
        /// <summary>
        /// The key pair is read from OzFeatureEncryption.RSAKey on first use and then kept. The
        /// public key sent in IndexB and the key used in TryParse therefore belong to one pair for
        /// the life of this editor.
        /// </summary>
        private OzRSAKeys _rsaKeyPair
        {
            get
            {
                if(_rsaKeyPairGenerated!=null)
                    return _rsaKeyPairGenerated;
                _rsaKeyPairGenerated=OzFeatureEncryption.RSAKey;
                return _rsaKeyPairGenerated;
            }
        }
        private OzRSAEncrypt? _rsaCryptoGenerated;
        /// <summary>
        /// The decryptor is built once, on first use, over that cached key pair.
        /// </summary>
        private OzRSAEncrypt _rsaCrypto
        {
            get{
                return _rsaCryptoGenerated??=new OzRSAEncrypt(_rsaKeyPair);
        }


}

        public event EventHandler<OzAjaxUpdateArgs_WithItemT<string>> OnInputValueChanged;

        /// <summary>
        /// The form field name is the name of the first password box.
        /// </summary>
        public string Name
        {
            get { return PassBox.Name; }
            set { PassBox.Name = value; }
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> list=base.HeadElements();
            list.Add(new OzHtmlHead_CSS("PasswordEditor.css"));
            list.Add(new OzHtmlHead_Script("PasswordEditor.js"));
            list.Add(new OzHtmlHead_Script("RSA.min.js"));
            return list;
        }

        /// <summary>
        /// Uses the default policy and turns hashing on.
        /// </summary>
        public OzGPC_PasswordEditor()
            :this(null)
        {

        }

        public OzGPC_PasswordEditor(OzPasswordPolicy? policy = null, bool isHashing = true)
        {
            _isHashing = isHashing;
            _policy = policy;
            if (_policy == null)
                _policy = new OzPasswordPolicy();

            // Double quotes become single quotes, so the policy object can sit inside the
            // double-quoted data-onsubmit attribute; JSON like {"a":1} becomes {'a':1}.
            string jsPolicy = OzSerialize.SerializeJsonToString(_policy).Replace("'","\'").Replace("\"", "'");
            // Both icons start on the x-mark until the client scripts validate the input.
            var passImg = CreateImage(XmarkImg);
            var passAgainImg = CreateImage(XmarkImg);
            var smiley = new OzGPC_Container() { Class = "PasswordEditorImage" };

            PassBox = new OzGPC_PasswordBoxInput();
            _passAgainBox = new OzGPC_PasswordBoxInput() { Placeholder = "Re-enter password" };
            _pubKeyBox = new OzGPC_TextBox("pubkey", "") { Visibility = OzVisibility.Hidden };

            // Must run after the boxes, the icons and the container exist, because their IDs are
            // embedded in the scripts.
            SetJSFunctions(jsPolicy, passImg, passAgainImg, smiley);
            // Reads _policy, so it must come after the null default above.
            var tooltip = CreateTooltip();

            var listBox = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "0.6em" };
            listBox.AddItems(PassBox, smiley, passImg, tooltip);

            var listAgain = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "0.6em" };
            listAgain.AddItems(_passAgainBox, passAgainImg);
            listAgain.CSS.Box.MarginTop="0.4em";
            listAgain.CSSUpdate();

            FormItems.CSS.Table.BorderSpacing="0";
            FormItems.CSSUpdate();

            AddItems(listBox);
            AddItems(listAgain);
            AddItems(_pubKeyBox);
        }

        /// <summary>
        /// Handlers added through an IInput&lt;string&gt; reference are dropped by these empty
        /// accessors and never reach the public OnInputValueChanged.
        /// </summary>
        event EventHandler<OzAjaxUpdateArgs_WithItemT<string>> IInput<string>.OnInputValueChanged
        {
            add {}
            remove {}
        }

        private OzGPC_Image CreateImage(string path)
        {
            return new OzGPC_Image(path) { Class = "PasswordEditorImage" };
        }

        private void SetJSFunctions(string jsPolicy, OzGPC_Image passImg, OzGPC_Image passAgainImg, OzGPC_Container smiley)
        {
            // A keyup in the first box runs both checks, so the match icon updates when the
            // original changes. A keyup in the confirmation box runs only the match check.
            string firstFn = "CheckPasswordValidation('" + PassBox.ID + "', " + jsPolicy + ", '" + smiley.ID + "', '" + passImg.ID + "');";
            string secondFn = "CheckPasswordAgain('" + _passAgainBox.ID + "', '" + PassBox.ID + "', '" + passAgainImg.ID + "', " + jsPolicy + ", '" + smiley.ID + "', '" + passImg.ID + "');";
            PassBox.JS.Script.OnKeyUp.Function = new OzJSFunction(firstFn + secondFn);
            // Image paths for the client script, the same as CheckImg and XmarkImg.
            PassBox.CustomData += "data-ok='Login/Images/check.png' ";
            PassBox.CustomData += "data-error='Login/Images/xmark.png' ";
            // The whole submit call is stored in a data attribute, with every ID the script needs,
            // the challenge string, the hashing flag and the ID of the public-key box.
            PassBox.CustomData += "data-onsubmit=\"SubmitPasswordInput('" + PassBox.ID + "', '" + _passAgainBox.ID + "', " + jsPolicy + ", '" + smiley.ID + "', '" + passImg.ID + "', '" + passAgainImg.ID + "', '" + _challangeString + "','"+_isHashing.ToString()+"', '"+_pubKeyBox.ID +"');\"";

            _passAgainBox.JS.Script.OnKeyUp.Function = new OzJSFunction(secondFn);
            _passAgainBox.CustomData += "data-ok='Login/Images/check.png' ";
            _passAgainBox.CustomData += "data-error='Login/Images/xmark.png' ";
        }

        /// <summary>
        /// Input that is not a string is ignored. Each non-empty value appends data-modify='yes'
        /// again, so repeated calls repeat the attribute.
        /// </summary>
        public void SetValue(object value)
        {
            if (value is string)
            {
                string v = value as string;
                this.Value = v;
                if(!string.IsNullOrEmpty(v))
                    PassBox.CustomData += " data-modify='yes'";
            }
        }

        public string Value
        {
            get; set;
        }

        /// <summary>
        /// A non-empty submission is decrypted into Value. An empty one keeps the current Value, so
        /// an untouched field keeps the stored password. The method always reports success.
        /// </summary>
        public bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            if (!string.IsNullOrEmpty(from))
            {
                Value = _rsaCrypto.DecryptJS(from);
            }
            to = Value;
            return true;
        }

        private OzGPC_TextBox? _pubKeyBox;
        private OzGPC_PasswordBoxInput? _passAgainBox;

        /// <summary>
        /// The public key is written only while the box is empty, so later renders reuse it.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            if (string.IsNullOrEmpty(_pubKeyBox.Value))
                _pubKeyBox.Value = _rsaKeyPair.PublicKey;
            base.IndexB(r);
        }

        /// <summary>
        /// The minimum-length line is always shown, and each enabled policy flag adds one more. For
        /// example, a policy with only Digit and Symbol set gives three lines.
        /// </summary>
        private OzGPC_Image CreateTooltip()
        {
            OzGPC_Image img = new OzGPC_Image("question.svg"){Class="PasswordEditorTooltip"};
            OzGPC_UL tooltipText = new OzGPC_UL(OzGPC_UL.Mode.UL);
            tooltipText.AddItem(new OzGPC_LI(new OzGPC_Label("Minimum " + _policy.AtLeastCharacters + " characters.")));
            if (_policy.Digit)
                tooltipText.AddItem(new OzGPC_LI(new OzGPC_Label("Must contain a number.")));
            if (_policy.UpperLetter)
                tooltipText.AddItem(new OzGPC_LI(new OzGPC_Label("Must contain an upper letter.")));
            if (_policy.LowerLetter)
                tooltipText.AddItem(new OzGPC_LI(new OzGPC_Label("Must contain a lower letter.")));
            if (_policy.Symbol)
                tooltipText.AddItem(new OzGPC_LI(new OzGPC_Label("Must contain a special character.")));

            OzGPCEx_ToolTip.AddToolTip(img,tooltipText);
            return img;
        }
    }
}
