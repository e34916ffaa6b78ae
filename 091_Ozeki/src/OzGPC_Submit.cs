namespace Ozeki
{
    /// <summary>
    /// A submit button of a form; value is its caption and the value sent with the form.
    /// </summary>
    [OzA_Model(typeof(OzGPC_Submit_Model), "Submit")]
    public class OzGPC_Submit : OzGPC_Input<string>
    {
        public OzGPC_Submit() : this("")
        {
        }

        public OzGPC_Submit(string value) : this(value, "")
        {
        }

        public OzGPC_Submit(string value, string name)
        {
            Value = value;
            Name = name;
            Class = OzGPC_Button.DefaultButton;
            // The click is reported to the server like a button's, where the form handles it.
            JS.Script.InitScript(OzScriptType.OnClick);
        }

        public new OzGPC_Submit_Model Model => base.Model as OzGPC_Submit_Model;

        /// <summary>
        /// Whether the button submits its form or is a plain button.
        /// </summary>
        public OzSubmitInputType InputType
        {
            get { return Model?.InputType == "button" ? OzSubmitInputType.Button : OzSubmitInputType.Submit; }
            set { if (Model != null) Model.InputType = value == OzSubmitInputType.Button ? "button" : "submit"; }
        }

        /// <summary>
        /// A click that the component does not allow (disabled) goes no further.
        /// </summary>
        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            return Enabled == false ? OzEventPropagation.Kill : OzEventPropagation.Continue;
        }
    }
}
