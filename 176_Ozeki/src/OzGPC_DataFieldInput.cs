/*
 * Edits one data field as a key and value pair with a label, a field-name text box followed by a
 * ":" separator, and a value area holding an OzDataFieldEnum combo box above a custom-value text
 * box. Choosing Custom in the combo box shows the text box and any other choice hides it, both
 * from the change event and from setFieldValue. Values come in through SetValue, which turns a
 * stored keyword back into a combo option and puts unmatched text into the custom box. They go out
 * through the IOzInputCollection TryParse, which rebuilds the pair from the controls. The child
 * controls sit in an OzGPC_List held by the model, and Dispose releases them under a lock after
 * detaching the change handler.
 */
using QWeb;
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_DataFieldInput_Model), "DataFieldInput")]
    public class OzGPC_DataFieldInput : OzGPC_Input<KeyValuePair<string, string>>, IOzInputCollection
    {

        #region Constants
        /// <summary>
        /// Shared width of the name box, the combo box and the custom-value box.
        /// </summary>
        const string INPUT_WIDTH = "160px";
        #endregion

        #region Data members

        private OzGPC_Label _label;
        private OzGPC_TextBox _tbFieldName;
        private OzGPC_ComboBox_Enum<OzDataFieldEnum> _cbFieldValueSelector;
        private OzGPC_TextBox _tbFieldCustomValue;

        #endregion

        #region Properties
        /// <summary>
        /// Hides the base Model with a typed view; the as cast yields null if the model is of
        /// another type.
        /// </summary>
        public new OzGPC_DataFieldInput_Model Model
        {
            get { return (base.Model as OzGPC_DataFieldInput_Model); }
        }

        /// <summary>
        /// Stored on the model so the model renders this list and indexes its children.
        /// </summary>
        protected new OzGPC_List Content
        {
            get { return Model.Content; }
            set { Model.Content = value; }
        }
        #endregion

        #region Initializing Components

        private OzGPC_TextBox createFieldNameInput(string value)
        {
            OzGPC_TextBox tbFieldName = new OzGPC_TextBox("", value, "Field name");
            tbFieldName.CSS.Box.Width = INPUT_WIDTH;
            // CSSUpdate applies the width change made just above.
            tbFieldName.CSSUpdate();

            return tbFieldName;
        }

        private OzGPC_ComboBox_Enum<OzDataFieldEnum> createFieldValueSelector(OzDataFieldEnum selectedOption)
        {
            OzGPC_ComboBox_Enum<OzDataFieldEnum> cbFieldValueSelector = new OzGPC_ComboBox_Enum<OzDataFieldEnum>("", selectedOption)
            {
                CSS = { Box = { Width = INPUT_WIDTH } }
            };
            cbFieldValueSelector.CSSUpdate();

            return cbFieldValueSelector;
        }

        private OzGPC_TextBox createFieldCustomValueInput()
        {
            OzGPC_TextBox tbFieldCustomValue = new OzGPC_TextBox("", "", "Field value");
            tbFieldCustomValue.CSS.Box.Width = INPUT_WIDTH;
            // Starts hidden; the constructor shows it only when the initial option is Custom.
            tbFieldCustomValue.CSS.Box.Display = BoxDisplay.None;
            tbFieldCustomValue.CSSUpdate();

            return tbFieldCustomValue;
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Attached in the constructor and detached in Dispose.
        /// </summary>
        private void fieldValueSelector_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<OzDataFieldEnum> e)
        {
            if (e.Item == OzDataFieldEnum.Custom)
            {
                showFieldCustomValueInput();
            }
            else
            {
                hideFieldCustomValueInput();
            }
        }
        private void showFieldCustomValueInput()
        {
            // Does nothing once the box is disposed or nulled, so a late change event after
            // Dispose is harmless.
            if (_tbFieldCustomValue == null || _tbFieldCustomValue.IsDisposed)
            {
                return;
            }
            _tbFieldCustomValue.CSS.Box.Display = BoxDisplay.Block;
            _tbFieldCustomValue.CSSUpdate();
            _tbFieldCustomValue.Refresh();
        }

        private void hideFieldCustomValueInput()
        {
            if (_tbFieldCustomValue == null || _tbFieldCustomValue.IsDisposed)
            {
                return;
            }
            _tbFieldCustomValue.CSS.Box.Display = BoxDisplay.None;
            _tbFieldCustomValue.CSSUpdate();
            _tbFieldCustomValue.Refresh();
        }
        #endregion

        #region Dispose
        public override void Dispose()
        {
            // The check is repeated inside the lock so two concurrent calls cannot both dispose
            // the children.
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                if (_label != null) { _label.Dispose(); _label = null; }
                if (_tbFieldName != null) { _tbFieldName.Dispose(); _tbFieldName = null; }
                if (_cbFieldValueSelector != null)
                {
                    // The handler is removed before disposing the combo box so no event reaches
                    // this object afterwards.
                    _cbFieldValueSelector.OnInputValueChanged -= fieldValueSelector_OnInputValueChanged;
                    _cbFieldValueSelector.Dispose(); _cbFieldValueSelector = null;
                }
                if (_tbFieldCustomValue != null) { _tbFieldCustomValue.Dispose(); _tbFieldCustomValue = null; }
                // The base disposal runs last, after every child control is released and nulled.
                base.Dispose();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// A value that is not a string pair resets Value through base.SetValue to the default pair
        /// and leaves the controls untouched. An empty key or empty value leaves the matching
        /// control unchanged, and the whole pair is then stored as Value.
        /// </summary>
        public override void SetValue(object value)
        {
            KeyValuePair<string, string> dataField;
            if (value is KeyValuePair<string, string>)
            {
                dataField = (KeyValuePair<string, string>)value;
            }
            else
            {
                base.SetValue(default(KeyValuePair<string, string>));
                return;
            }

            if (!string.IsNullOrEmpty(dataField.Key))
            {
                _tbFieldName.Value = dataField.Key.ToString();
            }

            if (!string.IsNullOrEmpty(dataField.Value))
            {
                setFieldValue(dataField.Value);
            }

            Value = dataField;
        }

        /// <summary>
        /// This overload ignores the request and returns the stored Value; the IOzInputCollection
        /// overload below reads the controls instead.
        /// </summary>
        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            to = Value;
            return true;
        }

        private void setFieldValue(string fieldValue)
        {
            // If the keyword maps to an option other than Custom, that option is selected and the
            // custom box is cleared and hidden; if it maps to Custom, the raw text goes into the
            // custom box and the box is shown.
            OzDataFieldEnum selectedOption = OzDataField.KeywordToEnum(fieldValue);
            _cbFieldValueSelector.Value = selectedOption;
            if (selectedOption == OzDataFieldEnum.Custom)
            {
                _tbFieldCustomValue.Value = fieldValue ?? "";
                showFieldCustomValueInput();
            }
            else
            {
                _tbFieldCustomValue.Value = "";
                hideFieldCustomValueInput();
            }
        }

        #endregion

        #region IManagedInput

        /// <summary>
        /// Sets the label from the form attribute, then names each control from the parent form
        /// name, the form name and the control's ID, so the same field used in several places gets
        /// distinct names, before loading the value.
        /// </summary>
        public void SetValue(object item, OzPropertyTreeItem ex)
        {
            updateLabel(ex.FormAttr);

            string parentName = "";
            // The parent name stays empty when any link of this chain is null; ex.FormAttr itself
            // is used without a check.
            if ((ex.ParentDescription != null) &&
                (ex.ParentDescription.FormAttr != null) &&
                (ex.ParentDescription.FormAttr.Name != null))
            {
                parentName = ex.ParentDescription.FormAttr.Name;
            }

            _tbFieldName.Name = parentName + ex.FormAttr.Name + _tbFieldName.ID;
            _cbFieldValueSelector.Name = parentName + ex.FormAttr.Name + _cbFieldValueSelector.ID;
            _tbFieldCustomValue.Name = parentName + ex.FormAttr.Name + _tbFieldCustomValue.ID;

            SetValue(item);
        }

        public bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
        {
            // Builds the pair from what the controls currently hold rather than from Value.
            string fieldValue = getFieldValue();
            to = new KeyValuePair<string, string>(_tbFieldName.Value, fieldValue);

            return true;
        }

        /// <summary>
        /// Does nothing; the value reaches its target only through TryParse.
        /// </summary>
        public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
        {
        }

        private void updateLabel(OzA_Form formAttr)
        {
            // The label shows the attribute's label text with a colon; CSS text from the attribute
            // is applied on top of the fixed classes.
            _label.Text = formAttr.Label + ":";
            _label.Class = "GeneratedLabel TextRight";
            if (!string.IsNullOrEmpty(formAttr.CSSLabel))
            {
                _label.CSS.BuildCSSFromString(formAttr.CSSLabel);
            }
            _label.CSS.Text.WhiteSpace = TextWhiteSpace.Pre_Wrap;
            _label.CSSUpdate();

        }

        private string getFieldValue()
        {
            // When EnumToKeyword gives null or empty for the selected option, the custom box text
            // is returned, with null turned into an empty string; otherwise the keyword itself is
            // the value.
            string keyword = OzDataField.EnumToKeyword(_cbFieldValueSelector.Value);
            if (string.IsNullOrEmpty(keyword))
            {
                return _tbFieldCustomValue.Value ?? "";
            }
            return keyword;
        }
        #endregion


        #region Construction and initializing methods

        /// <summary>
        /// Starts with an empty name and Custom selected, so the custom-value box is visible.
        /// </summary>
        public OzGPC_DataFieldInput() :
            this("", OzDataFieldEnum.Custom)
        {
        }

        public OzGPC_DataFieldInput(string fieldNameValue, OzDataFieldEnum selectedOption)
        {
            _label = new OzGPC_Label();
            _tbFieldName = createFieldNameInput(fieldNameValue);
            _cbFieldValueSelector = createFieldValueSelector(selectedOption);
            // The handler is attached before the controls are placed in the layout.
            _cbFieldValueSelector.OnInputValueChanged += fieldValueSelector_OnInputValueChanged;
            _tbFieldCustomValue = createFieldCustomValueInput();

            OzGPC fieldNameContainer = createFieldNameContainer(_tbFieldName);
            OzGPC_List fieldValueContainer = createFieldValueContainer(_cbFieldValueSelector, _tbFieldCustomValue);

            // One horizontal row with the label, the name with its separator, and the value area,
            // 2px apart.
            Content = new OzGPC_List
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "2px"
            };
            Content.AddItems(_label, fieldNameContainer, fieldValueContainer);

            // Needed because createFieldCustomValueInput always creates the box hidden.
            if (selectedOption == OzDataFieldEnum.Custom)
            {
                showFieldCustomValueInput();
            }
        }

        /// <summary>
        /// Wraps the name box in its own list and sets it beside the ":" separator in a horizontal
        /// row.
        /// </summary>
        private OzGPC createFieldNameContainer(OzGPC fieldName)
        {
            OzGPC_List fieldNameContainer = new OzGPC_List();
            fieldNameContainer.Add(fieldName);

            OzGPC_List container = new OzGPC_List
            {
                Orientation = OzListItemType.Horizontal
            };
            container.Add(fieldNameContainer);
            container.Add(createSeparator());

            return container;
        }

        private OzGPC_List createFieldValueContainer(OzGPC fieldValueSelector, OzGPC fieldCustomValue)
        {
            // Holds the combo box and the custom-value box 2px apart, with the combo box first.
            OzGPC_List fieldValueContainer = new OzGPC_List
            {
                ItemDistance = "2px",
            };
            fieldValueContainer.Add(fieldValueSelector);
            fieldValueContainer.Add(fieldCustomValue);

            return fieldValueContainer;
        }

        private OzGPC createSeparator()
        {
            OzGPC separator = new OzGPC_Label(":", true);
            separator.CSS.Box.Margin = "0 2px 0 2px";
            separator.CSSUpdate();

            return separator;
        }
        #endregion
    }
}
