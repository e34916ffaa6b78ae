/*
 * A combo box whose value is shown in a text box the user can type into, next to an arrow element
 * that opens the option list on the client. init builds that input row and wires its client
 * scripts, and every option gets hover and click scripts that write into the text box. On blur, a
 * value the client does not mark as new is parsed into T and set as Value, which in turn mirrors
 * it into the text box. Dispose removes the blur subscription before disposing the parts.
 */
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_ComboBoxEditable_Model), "ComboBoxEditable")]
    public class OzGPC_ComboBoxEditable<T> : OzGPC_ComboBox<T>
    {
        /// <summary>
        /// Returns the raw typed text, which may match no option, or an empty string once the text
        /// box is gone.
        /// </summary>
        public string TextInEditor
        {
            get
            {
                if (InputBox == null) return string.Empty;
                return InputBox.Value;
            }
        }

        /// <summary>
        /// Setting Value also writes its text into the text box, with null shown as an empty
        /// string, so the editor matches the selection.
        /// </summary>
        public override T Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                base.Value = value;
                InputBox.Value = value == null ? string.Empty : value.ToString();
            }
        }

        public OzGPC_Container ArrowDiv { get; private set; }
        public OzGPC_TextBox InputBox { get; private set; }
        /// <summary>
        /// Replacing the options re-applies the client scripts to each new option.
        /// </summary>
        public override List<OzGPC_Option> Options
        {
            get
            {
                return Model.Options;
            }
            protected set
            {
                Model.Options = value;
                GPCOptionsToStringOptions();
            }
        }

        /// <summary>
        /// Server-side blur handler: copies the client's selectedValue into the text box, and
        /// leaves it as it is when that parameter is absent.
        /// </summary>
        private void TexteditorExit(object sender, OzAjaxUpdateArgs e)
        {
            if (!e.RequestParameters.ContainsKey("selectedValue")) return;

            string valueToCheck = e.RequestParameters["selectedValue"];
            InputBox.Value = valueToCheck;
        }

        /// <summary>
        /// selectedIndex "-1" or selectedID "new" marks the text as a new entry. selectedID is
        /// checked last, so it wins when both are present: index "-1" with ID "3" counts as not
        /// new, and the value is parsed. The base handling runs in every case.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (request.RequestParamList.ContainsKey("ca"))
            {
                if (request.RequestParamList["ca"] == "OnBlur")
                {
                    bool isNew = false;

                    if (request.RequestParamList.ContainsKey("selectedIndex"))
                    {
                        if (request.RequestParamList["selectedIndex"] == "-1") isNew = true;
                        else isNew = false;
                    }
                    if (request.RequestParamList.ContainsKey("selectedID"))
                    {
                        if (request.RequestParamList["selectedID"] == "new") isNew = true;
                        else isNew = false;
                    }

                    if (!isNew && request.RequestParamList.ContainsKey("selectedValue"))
                    {
                        string value = request.RequestParamList["selectedValue"];

                        object parsed;
                        TryParse(request, this, value, out parsed);
                        this.Value = (T)parsed;
                    }
                }
            }
            base.OnClientActionReceived(request);
        }

        /// <summary>
        /// Re-applies the option scripts before the base class picks the selected index and value.
        /// </summary>
        protected override void SetSelectedIndexAndValue()
        {
            GPCOptionsToStringOptions();
            base.SetSelectedIndexAndValue();
        }

        /// <summary>
        /// Sets the option class and the client hover and click calls on every option, turning
        /// SendDefault off for both. The click call names this control, the text box and the option
        /// list, so InputBox must already exist. A null option list is skipped.
        /// </summary>
        private void GPCOptionsToStringOptions()
        {
            int idx = 0;
            if (Model.Options == null) return;
            foreach (OzGPC_Option option in Model.Options)
            {
                option.Class = "selectBoxAnOption";
                option.JS.Script.InitScript(OzScriptType.OnMouseOver);
                option.JS.Script.OnMouseOver.Function.Custom = $"highlightSelectBoxOption({option.ID});";
                option.JS.Script.OnMouseOver.Function.SendDefault = false;
                option.JS.Script.InitScript(OzScriptType.OnClick);
                option.JS.Script.OnClick.Function.Custom = $"selectOptionValue('{ID}', {InputBox.ID}, {ID}OptionsList, {option.ID}, {idx});";
                option.JS.Script.OnClick.Function.SendDefault = false;
            }
        }

        /// <summary>
        /// Gives an option added later the same class and client scripts as the existing ones.
        /// </summary>
        public override OzGPC_Option AddOption(string option)
        {
            var optionGPC = base.AddOption(option);
            optionGPC.Class = "selectBoxAnOption";
            optionGPC.JS.Script.InitScript(OzScriptType.OnMouseOver);
            optionGPC.JS.Script.OnMouseOver.Function.Custom = $"highlightSelectBoxOption({optionGPC.ID});";
            optionGPC.JS.Script.OnMouseOver.Function.SendDefault = false;
            optionGPC.JS.Script.InitScript(OzScriptType.OnClick);
            optionGPC.JS.Script.OnClick.Function.Custom = $"selectOptionValue('{ID}', {InputBox.ID}, {ID}OptionsList, {optionGPC.ID}, 0);";
            optionGPC.JS.Script.OnClick.Function.SendDefault = false;
            return optionGPC;
        }

        /// <summary>
        /// The model of the GPC; gives user access to the basic setting properties.
        /// </summary>
        public new OzGPC_ComboBoxEditable_Model Model => base.Model as OzGPC_ComboBoxEditable_Model;

        /// <summary>
        /// Appends this control's script and stylesheet after the base head elements.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            var headers = base.HeadElements();
            headers.Add(new OzHtmlHead_Script("ComboBoxEditable.js"));
            headers.Add(new OzHtmlHead_CSS("ComboBoxEditable.css"));
            return headers;
        }

        public OzGPC_ComboBoxEditable() : base(string.Empty, null)
        {
            init("", null, null);
        }

        public OzGPC_ComboBoxEditable(string name) : base(name, null)
        {
            init(name, null, null);
        }

        public OzGPC_ComboBoxEditable(string name, string nullOption) : base(name, nullOption)
        {
            init(name, nullOption, null);
        }

        public OzGPC_ComboBoxEditable(string name, string nullOption, List<T> options) : base(name, nullOption, options)
        {
            init(name, nullOption, options);
        }

        /// <summary>
        /// InputBox is created before the arrow's click script because that script embeds
        /// InputBox.ID. The text box blur runs both the server handler TexteditorExit and the
        /// client EditableComboOnBlur. The control's own OnBlur and OnChange functions are blanked
        /// where present.
        /// </summary>
        private void init(string name, string nullOption, List<T> options)
        {
            Model.Input = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "0"
            };
            Model.Input.CSS.Box.Top = "18px";
            Model.Input.CSSUpdate();
            InputBox = new OzGPC_TextBox();
            InputBox.CSS.Box.Width = "auto";
            InputBox.CSSUpdate();
            InputBox.JS.Script.InitScript(OzScriptType.OnBlur);
            InputBox.JS.OnBlur += TexteditorExit;
            ArrowDiv = new OzGPC_Container();
            ArrowDiv.JS.Script.InitScript(OzScriptType.OnClick);
            ArrowDiv.JS.Script.OnClick.Function.Custom = $"selectBox_showOptions(event, {ID}OptionsList, {InputBox.ID});";
            ArrowDiv.JS.Script.OnClick.Function.SendDefault = false;
            ArrowDiv.AddClass("selectBoxArrow");
            CSS.Box.Position = BoxPosition.Relative;
            CSSUpdate();

            Model.Input.AddItems(InputBox, ArrowDiv);

            InputBox.JS.Script.OnBlur.Function = new("EditableComboOnBlur(this);");

            if (JS.Script.OnBlur != null) JS.Script.OnBlur.Function = new("");
            if (JS.Script.OnChange != null) JS.Script.OnChange.Function = new("");

            // Runs last, so a subclass override can rely on the text box and arrow element
            // existing.
            InitItems();
        }

        protected virtual void InitItems()
        { }


        #region IDisposable

        /// <summary>
        /// The arrow element and text box are released before the base combo box. The double check
        /// of IsDisposed inside SYNC keeps a second caller out.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                disposeArrowDiv();
                disposeInputBox();

                base.Dispose();
            }
        }

        private void disposeArrowDiv()
        {
            if (ArrowDiv != null)
            {
                ArrowDiv.Dispose();
                ArrowDiv = null;
            }
        }

        private void disposeInputBox()
        {
            if (InputBox != null)
            {
                // Unsubscribes first, so that the disposed text box no longer holds a reference to
                // this control through the handler.
                if (InputBox.JS != null) InputBox.JS.OnBlur -= TexteditorExit;
                InputBox.Dispose();
                InputBox = null;
            }
        }

        #endregion
    }
}
