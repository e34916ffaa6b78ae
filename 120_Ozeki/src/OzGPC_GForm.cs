/*
 * Builds an HTML form around a data object and handles its Ok, Cancel, Back and close actions. The
 * constructor runs a fixed sequence: footer buttons, style, focus script, value updater, layout
 * table, then error label. On Ok, ModifySubmit branches on ActionType. Modify runs the value
 * updater on the request, raises OnModify or OnCancel depending on whether anything changed, and
 * then raises OnSubmit. New validates, then raises OnAdd. A failed validation records the invalid
 * inputs, switches the tab control to the tab page of the first one, opens its group box, and
 * clears indicators left on the other inputs. Assigning InputLines subscribes to property changes
 * of the inputs' managed parent objects, so server-side changes are copied into the matching
 * inputs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace Ozeki
{
    /// <summary>
    /// OzGPC_GForm class, generates a form with properties of an object.
    /// </summary>
    [OzA_Model(typeof(OzGPC_GForm_Model), "GForm")]
    public class OzGPC_GForm : OzGPC
    {
        /// <summary> The type of the Action button - possible values are: Modify, New(OzGPC_GForm.OzGFormActionType) </summary>
        public OzGFormActionType ActionType { get; set; }
        /// <summary> The name of the form, passed to the value updater. </summary>
        public string Name { get; set; }

        /// <summary> The data object, e.g.: OzTableSet class. </summary>
        public object DataObject = null;
        /// <summary> The list of OzPropertyTreeItems generated from the object. </summary> 
        public List<OzPropertyTreeItem> PropertyTree = null;
        /// <summary>
        /// Dictionary key used for group boxes whose input has no tab page name; see
        /// GetTabPageNameKey.
        /// </summary>
        public const string TAB_PAGE_NAME_UNKNOWN = "TabPageNameUnknown";

        /// <summary>
        /// Created in the constructor and cleared on Dispose; while it is null, EventCallOnAdd
        /// returns null without validating.
        /// </summary>
        private OzValueUpdater _valueUpdaterAndValidator;

        /// <summary> The complete list of the input elements. </summary>
        private ConcurrentDictionary<string, OzGForm_InputData> _inputLines;

        /// <summary>
        /// Inputs flagged by the most recent failed validation, keyed by the same names as
        /// InputLines; RemoveInvalidIndicators removes entries as it clears them.
        /// </summary>
        private ConcurrentDictionary<string, OzGForm_InputData> _invalidInputs = new ConcurrentDictionary<string, OzGForm_InputData>();

        /// <summary> The tab control of the form. </summary>
        public OzGPC_TabControl TabControl;
        /// <summary> The dictionary of group boxes, the key is the tab page name, the value is the list of group boxes on the tab page. </summary>
        public Dictionary<string, List<OzGPC_GroupBox>> GroupBoxesByTabPageName;

        /// <summary> The OK submit button of the form. </summary>
        public OzGPC_Submit Ok { get; set; }

        /// <summary> The Cancel submit button of the form. </summary>
        public OzGPC_Submit Cancel { get; set; }

        /// <summary> The Back button of the form. </summary>
        public OzGPC_Button Back { get; set; }
        /// <summary>
        /// Set to Invalid after a failed update, so the next successful update knows indicators
        /// must be removed.
        /// </summary>
        private OzGFormState State;

        private OzGForm_Style formStyle;
        /// <summary>
        /// Type stored by CreateBackButton and passed to OnCancel handlers when Back is clicked.
        /// </summary>
        private Type _type;
        private OzGPC_Label _errorLabel;

        /// <summary>
        /// Returns the GForm model.
        /// </summary>
        public new OzGPC_GForm_Model Model
        {
            get { return base.Model as OzGPC_GForm_Model; }
        }

        /// <summary>
        /// Adds the form stylesheet and script to the page head.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>
            {
                new OzHtmlHead_CSS("1/GForm.css"),
                new OzHtmlHead_Script("GForm.js"),
            };
        }

        /// <summary>
        /// Order matters: the button list must exist before the style is set, because the FormStyle
        /// setter rebuilds the buttons inside Model.ButtonList.
        /// </summary>
        private void createForm(OzGForm_Style style)
        {
            ActionType = OzGFormActionType.Modify;
            // Assigning an empty dictionary through the setter subscribes to nothing.
            InputLines = new ConcurrentDictionary<string, OzGForm_InputData>();

            State = OzGFormState.Valid;

            TabControl = null;
            createFooterButtonList();
            setDefaultStyle(style);
            focusFirstInput();
            createPostDataParser();
            createTable();
            createErrorLabel();
        }

        /// <summary>
        /// A null style is replaced by a default style, because InitStyle reads DisplayStyle and
        /// would throw on null.
        /// </summary>
        private void setDefaultStyle(OzGForm_Style style)
        {
            if (style == null)
            {
                style = new OzGForm_Style();
            }
            FormStyle = style;
            Class = "Generated";
            Title = string.Empty;
        }

        private void focusFirstInput()
        {
            // Client script that focuses the first non-hidden input inside this control's element
            // when it loads.
            OnLoad = "$('#" + ID + ":first *:input[type!=hidden]:first').focus();";
        }

        private void createTable()
        {
            Table = new OzGPC_Table();
            Table.CSS.Box.Width = "100%";
            Table.CSSUpdate();
        }

        private void createErrorLabel()
        {
            _errorLabel = new OzGPC_Label(string.Empty, "14px", OzColor.Red);
            _errorLabel.Visibility = OzVisibility.Hidden;
            _errorLabel.CSS.Box.PaddingBottom = "10px";
            _errorLabel.CSSUpdate();
        }

        private void createPostDataParser()
        {
            _valueUpdaterAndValidator = new OzValueUpdater();
        }

        /// <summary>
        /// Subscribes once per parent object: several inputs can share a parent, and
        /// alreadySubscribed prevents attaching the handler more than once to it. Inputs without a
        /// property tree item or without a managed parent are skipped.
        /// </summary>
        private void subscribeInputLinePropertyChanged(KeyValuePair<string, OzGForm_InputData> inputLine, List<object> alreadySubscribed)
        {
            if (IsDisposed) { return; }

            try
            {
                OzPropertyTreeItem propDesc = inputLine.Value.PropertyDesc as OzPropertyTreeItem;
                if (propDesc == null) { return; }

                OzManagedItem obj = propDesc.ParentObject as OzManagedItem;
                if (obj == null) { return; }

                // checking if this object is already subscribed
                if (alreadySubscribed.Contains(obj)) { return; }

                // subscribing for property changed
                obj.OnPropertyChanged += M_OnPropertyChanged;

                // adding the object to the list of already subscribed objects
                alreadySubscribed.Add(obj);
            }
            catch { }
        }

        /// <summary>
        /// Copies a changed property value from the server object into the input bound to that
        /// property on that same sender, then refreshes it. It stops at the first match. Failures
        /// on one line move on to the next one.
        /// </summary>
        private void M_OnPropertyChanged(object sender, OzPropertyChangedArgs e)
        {
            if (IsDisposed) { return; }
            if (string.IsNullOrEmpty(e.Property)) { return; }

            foreach (var inputLine in InputLines)
            {
                try
                {
                    OzPropertyTreeItem propDesc = inputLine.Value.PropertyDesc as OzPropertyTreeItem;
                    if (propDesc == null) { continue; }
                    if (propDesc.FormAttr.OriginalName != e.Property) { continue; }
                    // If the parent is not an OzManagedItem, the cast yields null and the call
                    // throws; the catch below swallows this, so the loop continues.
                    if (!(propDesc.ParentObject as OzManagedItem).Equals(sender)) { continue; }
                    IInput control = inputLine.Value.Input as IInput;
                    if (control == null) { continue; }
                    object value = propDesc.GetValue(sender, false);
                    control.SetValue(value);
                    inputLine.Value.Input.Refresh();
                    return;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Rebuilds _invalidInputs from the given invalid value names. Names without a matching
        /// input are ignored. It then selects the tab whose header HTML equals the tab page of the
        /// first invalid input, and opens the group box of every invalid input.
        /// </summary>
        private void ChangeSelectedTab(List<OzInvalidValue> temp, OzHttpResp response)
        {
            if (IsDisposed) { return; } // state changes inside an Event

            _invalidInputs.Clear();
            foreach (OzInvalidValue value in temp)
            {
                if (InputLines.TryGetValue(value.Name, out OzGForm_InputData input))
                {
                    _invalidInputs.TryAdd(value.Name, input);
                }
            }
            List<OzGForm_InputData> items = _invalidInputs.Values.ToList();
            // Nothing to show when none of the invalid names map to an input.
            if (items.Count <= 0) { return; }

            if (TabControl != null && TabControl.TabItems.Count > 0)
            {
                string tabPageName = items[0].PropertyDesc.FormAttr.TabPage;
                if (string.IsNullOrEmpty(tabPageName)) { return; }

                string htmlInclude;
                int count = 0;
                // Counts tabs until the header matches; for headers "General", "Advanced" and tab
                // page "Advanced", count ends at 1.
                foreach (OzGPC_TabItem tabItem in TabControl.TabItems)
                {
                    htmlInclude = (tabItem.Header as OzGPC_HtmlRaw).Html;
                    if (htmlInclude == tabPageName) { break; }
                    count++;
                }

                TabControl.ChangeSelectedIndex(count, response);
            }


            // Without group boxes there is nothing to expand.
            if (GroupBoxesByTabPageName.Count == 0) { return; }
            foreach (OzGForm_InputData input in items)
            {
                showInputData(input);
            }
        }

        /// <summary>
        /// Expands the group box holding the input so that its error is visible. Inputs outside any
        /// group box are left as they are.
        /// </summary>
        private void showInputData(OzGForm_InputData inputData)
        {
            if (IsDisposed) { return; }
            if (string.IsNullOrEmpty(inputData.PropertyDesc.FormAttr.GroupBox)) { return; }

            string tabPageName = inputData.PropertyDesc.FormAttr.TabPage;
            string groupBoxName = inputData.PropertyDesc.FormAttr.GroupBox;
            OzGPC_GroupBox groupbx = findGroupBox(tabPageName, groupBoxName);
            if (groupbx == null) { return; }

            groupbx.ShowContent();
        }

        /// <summary>
        /// Looks up the tab page's boxes by key, then picks the box whose title text equals the
        /// name. Titles must be unique per tab page, because SingleOrDefault throws on two matches.
        /// </summary>
        private OzGPC_GroupBox findGroupBox(string tabPageName, string groupBoxName)
        {
            string key = GetTabPageNameKey(tabPageName);
            if (!GroupBoxesByTabPageName.TryGetValue(key, out List<OzGPC_GroupBox> groupBoxes))
            {
                return null;
            }

            return groupBoxes.SingleOrDefault(x => (x.Title.Text == groupBoxName));
        }

        /// <summary>
        /// Maps a null or empty tab page name to TAB_PAGE_NAME_UNKNOWN, so that inputs without a
        /// page share one dictionary key; "Network" stays "Network".
        /// </summary>
        public static string GetTabPageNameKey(string tabPageName)
        {
            if (string.IsNullOrEmpty(tabPageName))
            {
                return TAB_PAGE_NAME_UNKNOWN;
            }
            return tabPageName;
        }

        /// <summary> The complete list of the input elements. </summary>
        public ConcurrentDictionary<string, OzGForm_InputData> InputLines
        {
            get { return _inputLines; }
            // The setter also wires property-change subscriptions for every input line; assigning
            // null only clears the field.
            set
            {
                _inputLines = value;
                if (_inputLines == null) { return; }

                List<object> alreadySubscribed = new List<object>();

                foreach (var inputLine in _inputLines)
                {
                    subscribeInputLinePropertyChanged(inputLine, alreadySubscribed);
                }
            }
        }

        /// <summary>
        /// Creates the horizontal footer list and the default Ok and Cancel buttons; placing them
        /// is left to addButtonsToModel.
        /// </summary>
        private void createFooterButtonList()
        {
            Model.ButtonList = new OzGPC_List
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "0",
            };
            CreateOKButton();
            CreateCancelButton();
        }

        /// <summary>
        /// Rebuilds the footer for a style. The list is cleared, which also removes a Back button
        /// inserted earlier. A PartialForm gets no buttons at all.
        /// </summary>
        private void addButtonsToModel(OzGForm_Style formStyle)
        {
            // unsubscribing from events of the current Ok, Cancel and Back buttons
            UnsubscribeButtons();

            // clearing the previously added buttons
            Model.ButtonList.Clear(true);

            if (formStyle.DisplayStyle == OzFormStyle.PartialForm) { return; }

            // adding the buttons corresponding the formStyle
            OzGPC buttons = createButtonList(formStyle);
            Model.ButtonList.Add(buttons, "100%", "auto");
        }

        /// <summary>
        /// Builds a vertical, right-aligned list of buttons for the style's ButtonType. Any
        /// ButtonType other than Ok and OkCancel yields an empty list.
        /// </summary>
        private OzGPC createButtonList(OzGForm_Style formStyle)
        {
            OzGPC_List flist = new OzGPC_List
            {
                Orientation = OzListItemType.Vertical,
                ItemDistance = "10px"
            };

            flist.CSS.Box.MarginRight = "0.5em";
            flist.CSS.Box.JustifyContent = BoxJustifyContent.Flex_End;
            flist.CSSUpdate();

            switch (formStyle.ButtonType)
            {
                case OzButtonSet.Ok:
                    // Only creates a new button when the current one is null or disposed; the
                    // handler is attached again on creation. A form that keeps its first Ok (the
                    // selection form) submits through its own handler.
                    CreateOKButton();
                    flist.Add(Ok);
                    break;
                case OzButtonSet.OkCancel:
                    CreateOKButton();
                    flist.Add(Ok);
                    CreateCancelButton();
                    // Removing before adding leaves exactly one handler, whether Cancel was just
                    // created with its handler or reused after UnsubscribeButtons.
                    Cancel.JS.OnClick -= CancelButton_OnClick;
                    Cancel.JS.OnClick += CancelButton_OnClick;
                    flist.Add(Cancel);
                    break;
            }

            return flist;
        }


        /// <summary>
        /// Detaches this form's handlers so that the buttons can be re-added or disposed without
        /// firing twice.
        /// </summary>
        private void UnsubscribeButtons()
        {
            if (Ok != null && Ok.JS != null) { Ok.JS.OnClick -= OKButton_OnClick; }
            if (Cancel != null && Cancel.JS != null) { Cancel.JS.OnClick -= CancelButton_OnClick; }
            if (Back != null && Back.JS != null) { Back.JS.OnClick -= BackButton_OnClick; }
        }

        /// <summary>
        /// Creates the Back button at most once while it is alive, and inserts it first in the
        /// footer. The given type is stored for the Back event.
        /// </summary>
        public void CreateBackButton(Type type)
        {
            if ((Back != null) && !Back.IsDisposed) { return; }

            _type = type;
            Back = new OzGPC_Button("Back");
            Back.JS.OnClick += BackButton_OnClick;
            Back.Class = "OzGrayControlButton OzControlButton";
            Back.CSS.Box.Width = "77px";
            Back.CSS.Box.MarginLeft = "0.5em";
            Back.CSSUpdate();

            Model.ButtonList.Insert(0, Back, "auto", "auto");
        }

        /// <summary> 
        /// Handler function on Back events.
        /// </summary>      
        /// <param name="e">AjaxUpdateArgs to update the client</param>
        private void BackButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Back acts only for New forms: it disposes the unsaved object and reports a cancel
            // with no item but with the stored type.
            if (ActionType != OzGFormActionType.New) { return; }

            DataDispose();
            OzAjaxUpdateArgs_WithItem ne = new OzAjaxUpdateArgs_WithItem(e, null);
            ne.Type = _type;
            CallOnCancel(ne);
        }

        /// <summary>
        /// Creates Ok only when it is missing or disposed; its submit name is the form ID plus
        /// "ModifySubmit".
        /// </summary>
        private void CreateOKButton()
        {
            if (Ok == null || Ok.IsDisposed)
            {
                Ok = new OzGPC_Submit("Ok", (ID + "ModifySubmit"));
                Ok.JS.OnClick += OKButton_OnClick;
                Ok.CSS.Box.Width = "77px";
                Ok.CSSUpdate();
                Ok.Class = "OzBlueControlButton OzControlButton";
            }
        }

        /// <summary> 
        /// Handler function on OkButton events.
        /// </summary>      
        /// <param name="e">AjaxUpdateArgs to update the client</param>

        private void OKButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            ModifySubmit(e);
        }


        /// <summary>
        /// Creates Cancel only when it is missing or disposed, and attaches the cancel handler at
        /// creation.
        /// </summary>
        private void CreateCancelButton()
        {
            if (Cancel == null || Cancel.IsDisposed)
            {
                Cancel = new OzGPC_Submit("Cancel");
                Cancel.JS.OnClick += CancelButton_OnClick;
                Cancel.Class = "OzBlueControlButton OzControlButton";
            }
        }

        /// <summary> 
        /// Handler function on CancelButton events.
        /// </summary>      
        /// <param name="e">AjaxUpdateArgs to update the client</param>
        private void CancelButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // OnCancel handlers receive DataObject before DataDispose runs, so they still see the
            // object.
            CallOnCancel(e);

            DataDispose();
            Refresh();
        }

        /// <summary>
        /// Only New forms dispose their data object, and only when it is an OzManagedItem; in
        /// Modify mode the object is left untouched.
        /// </summary>
        private void DataDispose()
        {
            if (ActionType != OzGFormActionType.New) { return; }
            if (!(DataObject is OzManagedItem)) { return; }

            (DataObject as OzManagedItem).Dispose();
            DataObject = null;
        }

        /// <summary>
        /// Event that we call, when the user adds a new entity in the form.
        /// </summary>
        public event EventHandler<OzAjaxUpdateArgs_WithItem> OnAdd;

        /// <summary>
        /// EventCallOnAdd validates first, so the args raised are null when validation fails.
        /// </summary>
        private void CallOnAdd(OzAjaxUpdateArgs e)
        {
            OnAdd.Raise(this, EventCallOnAdd(e));
        }

        /// <summary>
        /// The cancel event, when the cancel button clicked, we call this event function.
        /// </summary>
        public event EventHandler<OzAjaxUpdateArgs_WithItem> OnCancel;
        public void CallOnCancel(OzAjaxUpdateArgs_WithItem e)
        {
            OnCancel.Raise(this, e);
        }
        /// <summary>
        /// Wraps the args together with the current DataObject.
        /// </summary>
        private void CallOnCancel(OzAjaxUpdateArgs e)
        {
            OzAjaxUpdateArgs_WithItem ne = new OzAjaxUpdateArgs_WithItem(e, DataObject);

            CallOnCancel(ne);
        }

        /// <summary>
        /// Event raised when the form is submitted.
        /// </summary>
        public event EventHandler<OzAjaxUpdateArgs_WithItem> OnSubmit;
        public void CallOnSubmit(OzAjaxUpdateArgs e)
        {
            OnSubmit.Raise(this, new OzAjaxUpdateArgs_WithItem(e, DataObject));
        }

        /// <summary>
        /// Call this function to update the form on the client, after we updated the form on the server. 
        /// </summary>
        protected virtual void CallOnUpdated(OzAjaxUpdateArgs e)
        {
            OzAjaxUpdateArgs_WithItem ne = new OzAjaxUpdateArgs_WithItem(e, DataObject);
            OnModify.Raise(this, ne);
        }

        /// <summary>
        /// The modify event that we call, when the form is being modified.
        /// </summary>
        public event EventHandler<OzAjaxUpdateArgs_WithItem> OnModify;
        /// <summary>
        /// Returns false when the value updater fails. It returns true when nothing changed, and in
        /// that case raises OnCancel instead of OnModify. It returns true with OnModify when values
        /// changed.
        /// </summary>
        public bool CallOnModify(OzAjaxUpdateArgs e)
        {
            bool modified;
            if (!ModifyUpdate(e.Request, out modified))
            {
                OzLogger.Log(OzFramework.LogSource, LogLevel.ERROR, "Could not update form data, because the valueupdater returned false.");
                return false;
            }
            if (!modified)
            {
                CallOnCancel(e);
                return true;
            }

            CallOnUpdated(e);
            return true;
        }

        /// <summary>
        /// Runs the value updater, which appends any errors to invalidValues. On success it clears
        /// earlier indicators if the form was invalid. On failure it reacts only to the errors
        /// added during this call, then strips indicators from inputs that are no longer invalid.
        /// </summary>
        private bool ModifyUpdate(OzHttpRequestParams request, out bool modified, bool setvalues = true, List<OzInvalidValue> invalidValues = null)
        {
            if (invalidValues == null)
            {
                invalidValues = new List<OzInvalidValue>();
            }

            // Snapshot of the errors present before the update; for example, if it is empty and
            // the updater adds two errors, Except(temp) yields both.
            List<OzInvalidValue> temp = invalidValues.ToList();

            OzValueUpdaterResult success = _valueUpdaterAndValidator.Update(request, this, DataObject, PropertyTree, request.RequestParamList, Name, FormStyle, invalidValues);

            var isSuccess = success.IsSuccess;
            modified = success.IsModified;

            if (isSuccess)
            {
                if (State == OzGFormState.Invalid)
                {
                    RemoveInvalidIndicators();
                }

                State = OzGFormState.Valid;
                return true;
            }

            // these invalid values are the new ones
            var newInvalidValues = invalidValues.Except(temp).ToList();
            ChangeSelectedTab(newInvalidValues, request.Response);

            // these input except the invalid inputs
            var input = new ConcurrentDictionary<string, OzGForm_InputData>(this.InputLines.Except(_invalidInputs));
            RemoveInvalidIndicators(input);

            State = OzGFormState.Invalid;
            return false;
        }

        /// <summary>
        /// Modify raises OnSubmit after CallOnModify, whatever CallOnModify returned.
        /// </summary>
        public void ModifySubmit(OzAjaxUpdateArgs e)
        {
            switch (ActionType)
            {
                case OzGFormActionType.Modify:
                    CallOnModify(e);
                    CallOnSubmit(e);
                    break;
                case OzGFormActionType.New:
                    CallOnAdd(e);
                    break;
            }
        }

        /// <summary>
        /// OnClientActionReceived event is triggered, when a custom action arrives from the client.
        /// </summary>
        /// <param name="request">HttpRequestParam</param>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (IsDisposed) { return; }
            // Only the client action "ca" with the value "Close" is handled; it is reported as a
            // cancel carrying DataObject.
            if (!request.RequestParamList.ContainsKey("ca")) { return; }
            if (request.RequestParamList["ca"] != "Close") { return; }

            OzAjaxUpdateArgs_WithItem e = new OzAjaxUpdateArgs_WithItem(request, DataObject);
            CallOnCancel(e);
        }

        /// <summary> The title of the form. </summary>
        public string Title
        {
            get { return Model.Title; }
            set
            {
                // Null titles are ignored; createForm sets an empty string.
                if (value == null) { return; }

                Model.Title = value;
            }
        }

        /// <summary> The description of the form. </summary>
        public OzGPC Description
        {
            get { return Model.Description; }
            // A non-null description gets 5px padding applied on assignment.
            set
            {
                Model.Description = value;
                if (Model.Description != null)
                {
                    Model.Description.CSS.Box.Padding = "5px";
                    Model.Description.CSSUpdate();
                }
            }
        }

        public OzGPC_Table Table
        {
            get { return Model.Table; }
            set
            {
                // Null is ignored, so the model keeps its previous table.
                if (value == null) { return; }

                Model.Table = value;
            }
        }

        public OzGForm_Style FormStyle
        {
            get
            {
                return formStyle;
            }
            set
            {
                // InitStyle runs before the field is stored and rebuilds the footer buttons for
                // the new style.
                InitStyle(value);

                formStyle = value;
            }
        }

        private void InitStyle(OzGForm_Style formStyle)
        {
            // FullForm shows the title; FullFormWithoutHeader and PartialForm hide it through an
            // inline style attribute string.
            switch (formStyle.DisplayStyle)
            {
                case OzFormStyle.FullForm:
                    Model.HideTitle = string.Empty;
                    break;
                case OzFormStyle.FullFormWithoutHeader:
                case OzFormStyle.PartialForm:
                    Model.HideTitle = "style='display: none;'";
                    break;
            }

            addButtonsToModel(formStyle);
        }

        /// <summary>
        /// Validates the request into DataObject. On success, OzC objects get a new ID and logging
        /// is initialized, and the args carry the object. On failure it marks invalid inputs,
        /// clears stale indicators, and returns null.
        /// </summary>
        private OzAjaxUpdateArgs_WithItem EventCallOnAdd(OzAjaxUpdateArgs e)
        {
            List<OzInvalidValue> tmp = new List<OzInvalidValue>();

            if (_valueUpdaterAndValidator == null) { return null; }
            if (_valueUpdaterAndValidator.Update(e.Request, this, DataObject, PropertyTree, e.RequestParameters, Name, FormStyle, tmp).IsSuccess)
            {
                // A new connection is stored and logs under the name@domain its form gave it.
                (DataObject as OzC)?.CreateNewID();
                (DataObject as OzC)?.InitLogging(true);
                return new OzAjaxUpdateArgs_WithItem(e, DataObject);
            }

            ChangeSelectedTab(tmp, e.Response);

            if (InputLines == null) { return null; }
            var input = new ConcurrentDictionary<string, OzGForm_InputData>(this.InputLines.Except(_invalidInputs));
            RemoveInvalidIndicators(input);

            return null;
        }

        /// <summary>
        /// Runs indicator removal on the given inputs using a newly constructed form.
        /// </summary>
        public static void RemoveInvalid(ConcurrentDictionary<string, OzGForm_InputData> inputs)
        {
            var form = new OzGPC_GForm();
            form.RemoveInvalidIndicators(inputs);
        }

        /// <summary>
        /// Clears error decoration only from inputs flagged IsTemp, defaulting to _invalidInputs.
        /// Removing entries while iterating is permitted because ConcurrentDictionary enumeration
        /// tolerates concurrent changes.
        /// </summary>
        private void RemoveInvalidIndicators(ConcurrentDictionary<string, OzGForm_InputData> inputs = null)
        {
            if (inputs == null)
            {
                inputs = _invalidInputs;
            }

            foreach (KeyValuePair<string, OzGForm_InputData> input in inputs)
            {
                if (!input.Value.IsTemp) { continue; }

                OzGForm_InputData item = input.Value;

                // Inputs described by a form attribute keep the error in their own row, so the row
                // is emptied and the flag reset. Other inputs carry a tooltip and trailing element
                // inside a list, which are removed from it.
                if (item.PropertyDesc.FormAttr != null) // standard input
                {
                    if (item.Input != null)
                    {
                        item.Input.CSS.Basic.RemoveCSS(BasicUIPropertiesEnum.Outline);
                        item.Input.RefreshStyle();
                    }
                    item.Row.Clear();
                    item.ToolTip = null;
                    item.After = null;
                    item.List = null;
                    item.IsTemp = false;
                    item.Row.Refresh();
                }
                else // placed value input
                {
                    item.Input.CSS.Basic.RemoveCSS(BasicUIPropertiesEnum.Outline);
                    item.Input.RefreshStyle();

                    item.List.Remove(item.ToolTip, true);
                    item.List.Remove(item.After, true);
                    item.List.Refresh();
                }

                _invalidInputs.TryRemove(input.Key, out _);
            }
        }

        /// <summary>
        /// An empty message hides the label. The label is added as a new row 0 of the table the
        /// first time; later calls only refresh it. Table.Records[0] must exist.
        /// </summary>
        private void UpdateErrorLabel(string errorMessage)
        {
            _errorLabel.Text = errorMessage;
            _errorLabel.Visibility = (errorMessage == string.Empty) ? OzVisibility.Hidden : OzVisibility.Visible;
            if (!Table.Records[0].Contains(_errorLabel))
            {
                Table.AddRow(0, new OzGPC_TableRow(new List<OzGPC_TableData> { new OzGPC_TableData(_errorLabel) }));

                Table.Refresh();
            }
            else
            {
                _errorLabel.Refresh();
            }
        }

        public OzGPC_GForm() : this(null) { }

        public OzGPC_GForm(OzGForm_Style style = null)
        {
            createForm(style);
        }

        /// <summary>
        /// The IsDisposed check is repeated inside the lock, so concurrent callers dispose only
        /// once. Inputs are cleared and unsubscribed first, then the containers that hold them.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) { return; }

            lock (SYNC)
            {
                if (IsDisposed) { return; }

                TableClear();
                disposeGroupBoxes();
                disposeDescription();
                disposeButtons();
                disposeTabControl();
                disposeTable();
                disposeErrorLabel();

                PropertyTree = null;

                _valueUpdaterAndValidator = null;

                base.Dispose();
            }
        }

        /// <summary>
        /// Empties the table, disposes every input line, unsubscribes this form from managed
        /// parents, and drops the input and property tree collections.
        /// </summary>
        public void TableClear()
        {
            if (Table != null)
            {
                Table.Clear(); // this resets all table rows, clear is recursive
            }

            if (InputLines != null)
            {
                // first, we dispose the _after_ elements
                foreach (var input in InputLines)
                {
                    input.Value.Dispose();
                }

                // now we can dispose the inputs
                foreach (var input in InputLines)
                {
                    OzPropertyTreeItem propDesc = input.Value.PropertyDesc as OzPropertyTreeItem;
                    if (propDesc != null)
                    {
                        OzManagedItem obj = propDesc.ParentObject as OzManagedItem;

                        if (obj != null)
                        {
                            obj.OnPropertyChanged -= M_OnPropertyChanged;
                            input.Value.Dispose();
                        }
                    }
                }

                InputLines.Clear();

                // Assigning null through the setter returns before any subscription work.
                InputLines = null;
            }

            if (PropertyTree != null)
            {
                PropertyTree.Clear();
                PropertyTree = null;
            }
        }


        private void disposeTabControl()
        {
            if (TabControl != null)
            {
                TabControl.Dispose();
                TabControl = null;
            }
        }

        /// <summary>
        /// Disposes every group box on every tab page, then empties and drops the dictionary.
        /// </summary>
        private void disposeGroupBoxes()
        {
            if (GroupBoxesByTabPageName == null) { return; }

            foreach (var dictionaryItem in GroupBoxesByTabPageName)
            {
                List<OzGPC_GroupBox> groupBoxes = dictionaryItem.Value;

                foreach (OzGPC_GroupBox groupBox in groupBoxes)
                {
                    // disposing the group box will dispose the content as well.
                    groupBox.Dispose();
                }

                groupBoxes.Clear();
            }

            GroupBoxesByTabPageName.Clear();
            GroupBoxesByTabPageName = null;
        }

        private void disposeDescription()
        {
            if (Description != null)
            {
                Description.Dispose();
                Description = null;
            }
        }

        /// <summary>
        /// Each button's click handler is detached before the button is disposed.
        /// </summary>
        private void disposeButtons()
        {
            if (Ok != null)
            {
                if (Ok.JS != null)
                {
                    Ok.JS.OnClick -= OKButton_OnClick;
                }
                Ok.Dispose();
                Ok = null;
            }

            if (Cancel != null)
            {
                if (Cancel.JS != null)
                {
                    Cancel.JS.OnClick -= CancelButton_OnClick;
                }
                Cancel.Dispose();
                Cancel = null;
            }

            if (Back != null)
            {
                if (Back.JS != null)
                {
                    Back.JS.OnClick -= BackButton_OnClick;
                }
                Back.Dispose();
                Back = null;
            }
        }

        private void disposeErrorLabel()
        {
            if (_errorLabel != null)
            {
                _errorLabel.Dispose();
                _errorLabel = null;
            }
        }

        private void disposeTable()
        {
            if (Table != null)
            {
                Table.Dispose();
                Table = null;
            }
        }

        /// <summary>
        /// Stored as a signed byte; decides whether Ok raises modify and submit events or the add
        /// event, and whether Back and Cancel dispose the data object.
        /// </summary>
        public enum OzGFormActionType : SByte
        {
            [OzA_NiceTypeName("modify")]   // modify the element of the object
            Modify = 0,
            [OzA_NiceTypeName("new")]      // add a new element to the object's collection
            New = 1
        }
    }

    /// <summary> 
    /// A GForm, which updates the third party item automatically if the form is submitted correctly
    /// </summary>
    public class OzGPC_GForm_AutoUpdate : OzGPC_GForm
    {
        string _popupMessageOnOK;
        string _jumpToUrlOnOK;
        /// <summary>
        /// Cancel exists at this point because the base constructor created it; a non-empty
        /// jumpToUrlOnCancel replaces its client click with navigation to "/?a=" plus that value.
        /// </summary>
        public OzGPC_GForm_AutoUpdate(string popupMessageOnOK, string jumpToUrlOnOK = "", string jumpToUrlOnCancel = "") : base()
        {
            _jumpToUrlOnOK = jumpToUrlOnOK;
            _popupMessageOnOK = popupMessageOnOK;
            if (!string.IsNullOrEmpty(jumpToUrlOnCancel))
            {
                Cancel.JS.Script.OnClick.Function = new OzJSFunction("window.location.href='/?a=" + jumpToUrlOnCancel + "';");
            }
        }

        /// <summary>
        /// After OnModify, pushes the item to its item manager with MasterUpdate. Navigation to the
        /// OK URL takes precedence over the popup message. Any exception here is swallowed.
        /// </summary>
        protected override void CallOnUpdated(OzAjaxUpdateArgs e)
        {
            base.CallOnUpdated(e);

            try
            {
                OzManagedItem obj = DataObject as OzManagedItem;
                if (obj == null) { return; }

                OzManagedItem dmg = obj.M.GetItemManager();
                if (dmg != null)
                {
                    (dmg as OzItemManager).MasterUpdate(obj, true);
                }

                // The request path without its trailing slash; for "/admin/" and "Users" the
                // target becomes "/admin/?a=Users".
                string host = e.Context.Request.Url.AbsolutePath.TrimEnd('/');
                if (!string.IsNullOrEmpty(_jumpToUrlOnOK))
                {
                    e.Response.NavigateTo(host + "/?a=" + _jumpToUrlOnOK);
                }
                else if (!string.IsNullOrEmpty(_popupMessageOnOK))
                {
                    e.Response.Alert(_popupMessageOnOK);
                }
            }
            catch { }
        }

    }
}
