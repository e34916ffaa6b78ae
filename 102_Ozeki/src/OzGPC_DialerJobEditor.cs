/*
 * Builds a four-row table form (job name, address book, content, connection) for editing a dialer
 * job request, and converts between that form and an OzDialerJobRequest. SetValue stores the
 * request in Value, fills the combo boxes from the address book, content and connection managers,
 * and marks the options that match the request; the connection list is then built by
 * FillConnectionComboBox, which reads Value. When the user picks another content on the page, the
 * change handler rebuilds the connection options. TryParse goes the other way: it reads the four
 * posted fields by the names the controls were created with and resolves them through the managers
 * into a new request.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Ozeki
{
    /// <summary>
    ///     <para> GPC element to configurate dialer jobs by click and place method. </para>
    ///     <para> It is a <see cref="OzGPC_Table" />. In that table we placed GPC's to handle dialer job configuration. </para>
    ///     <para>
    ///         It is an <see cref="IInput" />, because it has a value that we can work with, and a
    ///         <see cref="Name" /> that refers to inputs past value.
    ///     </para>
    /// </summary>
    public class OzGPC_DialerJobEditor : OzGPC_Table, IOzInputCollection
    {
        #region Fields

        private OzGPC_ComboBox4ItemManager<OzAddressBook> _addressBook;

        private OzGPC_ComboBox4ItemManager<OzContent> _content;
        private OzGPC_ComboBox4ItemManager<OzC> _connection;

        private OzGPC_TextBox _name;

        protected OzGPC_Label NameLabel;
        protected OzGPC_Label ContentLabel;
        protected OzGPC_Label AddressbookLabel;
        protected OzGPC_Label ConnectionLabel;

        public OzGPC_ComboBox4ItemManager<OzContent> Content
        {
            get => _content;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds one row of exactly two cells, the label and then the control, both set not to wrap.
        /// The preview editor relies on this count when it checks how many columns a row has.
        /// </summary>
        protected void TableAddRow(OzGPC label, OzGPC combobox)
        {
            var labeltabledata = new OzGPC_TableData(label);
            labeltabledata.CSS.Text.WhiteSpace = TextWhiteSpace.Nowrap;
            labeltabledata.CSSUpdate();
            var comboboxtabledata = new OzGPC_TableData(combobox);
            comboboxtabledata.CSS.Text.WhiteSpace = TextWhiteSpace.Nowrap;
            comboboxtabledata.CSSUpdate();
            var tablerow = new OzGPC_TableRow();
            tablerow.AddTableData(labeltabledata);
            tablerow.AddTableData(comboboxtabledata);
            AddRow(tablerow);
        }

        /// <summary>
        /// The names passed to the controls are the keys TryParse later reads from the posted
        /// values, so renaming one here breaks parsing. Each control fills its cell but is capped
        /// at 200 pixels. Rows are added in the order name, address book, content, connection, so
        /// code that addresses a row by index depends on this order.
        /// </summary>
        public OzGPC_DialerJobEditor()
        {
            _addressBook = new OzGPC_ComboBox4ItemManager<OzAddressBook>(OzAddressbookManager.Instance,
                "DialerJobAddressBook");
            _content = new OzGPC_ComboBox4ItemManager<OzContent>(OzContentManager.Instance, "DialerJobContent");
            _connection = new OzGPC_ComboBox4ItemManager<OzC>(OzConnectionManager.Instance, "DialerJobConnection",
                (string)null, typeof(OzGPC_HumanConnectionsTypeSelector));
            _name = new OzGPC_TextBox("DialerJobName");
            NameLabel = new OzGPC_Label("Job name:");
            ContentLabel = new OzGPC_Label("Content:");
            AddressbookLabel = new OzGPC_Label("Address book:");
            ConnectionLabel = new OzGPC_Label("Connection:");
            NameLabel.Bold = true;
            ContentLabel.Bold = true;
            AddressbookLabel.Bold = true;
            ConnectionLabel.Bold = true;
            _addressBook.CSS.Box.Width = "100%";
            _addressBook.CSS.Box.MaxWidth = "200px";
            _addressBook.CSSUpdate();
            _content.CSS.Box.Width = "100%";
            _content.CSS.Box.MaxWidth = "200px";
            _content.CSSUpdate();
            _connection.CSS.Box.Width = "100%";
            _connection.CSS.Box.MaxWidth = "200px";
            _connection.CSSUpdate();
            _name.CSS.Box.Width = "100%";
            _name.CSS.Box.MaxWidth = "200px";
            _name.CSSUpdate();
            TableAddRow(NameLabel, _name);
            TableAddRow(AddressbookLabel, _addressBook);
            TableAddRow(ContentLabel, _content);
            TableAddRow(ConnectionLabel, _connection);
            // Dispose removes this handler before it disposes the content combo box.
            _content.OnInputValueChanged += Content_OnChange;
        }

        /// <summary>
        /// Handles a content change made on the page. The option marked as selected is passed on so
        /// the connection list can follow the new content; if no option is marked, null is passed.
        /// </summary>
        private void Content_OnChange(object sender, OzAjaxUpdateArgs_WithItemT<OzContent> e)
        {
            var selectedOption = Content.Options.Find(options => options.IsSelected);
            ContentChanged_SetConnection(selectedOption);
        }

        /// <summary>
        /// The connection combo box is cleared before it is refilled, because
        /// FillConnectionComboBox only appends options. The option's Value is the content ID that
        /// SetValue gave it, and it is used here to look up the content. Value must already hold a
        /// request, because the fill reads its Connection_ID.
        /// </summary>
        protected virtual void ContentChanged_SetConnection(OzGPC_Option option)
        {
            var selectedContent = OzContentManager.Instance[option.Value];
            _connection.Clear();
            FillConnectionComboBox(selectedContent);
            _connection.Refresh();
        }

        #endregion

        #region Interface Implementations

        public string Name { get; set; }

        /// <summary>
        /// Holds the request last given to SetValue. FillConnectionComboBox reads its
        /// Connection_ID, while TryParse builds a separate request and leaves this one unchanged.
        /// </summary>
        public OzDialerJobRequest Value { get; set; }

        #endregion

        #region Used Interface Implementations

        /// <summary>
        ///     We set <see cref="OzGPC_TextBox" />, <see cref="OzGPC_ComboBox4ItemManager{T}" />, and
        ///     <see cref="OzGPC_ComboBox{TValueType}" />'s value on based on the value of this editor, if this editor can parse
        ///     the value otherwise it doesn't sets the values.
        /// </summary>
        /// <param name="value">
        ///     The value to set to our GPC. If this value is an proper <see cref="OzDialerJobRequest" /> then we set the
        ///     values, otherwise we do nothing.
        /// </param>
        public virtual void SetValue(object value)
        {
            // Any other value, including null, leaves both the form and Value untouched.
            if (value is OzDialerJobRequest)
            {
                Value = value as OzDialerJobRequest;
                _name.Value = Value.Name;
                // The old options are removed first, so repeated calls do not stack duplicate
                // options.
                ClearCombos();
                foreach (var adressbook in OzAddressbookManager.Instance.Select().Query())
                {
                    // An option is marked when its ID equals the request's address book ID; a
                    // request without an address book marks none.
                    var found = Value.AddressBook == null ? false : Value.AddressBook.ID == adressbook.ID;
                    var option = new OzGPC_Option(adressbook.Name, adressbook.ID, found);
                    option.Object = adressbook;
                    _addressBook.AddOption(option);
                }

                // Tracks whether any content matched the request, so that a fallback selection can
                // be made below.
                var noSelectedContent = true;
                foreach (var content in OzContentManager.Instance.Select().Query())
                {
                    var found = Value.ContentToDeliver == null ? false : Value.ContentToDeliver.ID == content.ID;
                    if (found)
                        noSelectedContent = false;
                    var option = new OzGPC_Option(content.Name, content.ID, found);
                    option.Object = content;
                    _content.AddOption(option);
                }

                // If there is no content at all, nothing is selected and the connection list stays
                // empty. Otherwise, when nothing matched, the first content is selected, and the
                // connection list is filled for whichever content ends up selected.
                if (OzContentManager.Instance.Count != 0)
                {
                    if (noSelectedContent)
                        _content.SelectedIndex = 0;
                    var selectedContent = OzContentManager.Instance[_content.SelectedOption.Value];
                    FillConnectionComboBox(selectedContent);
                }
            }
        }

        /// <summary>
        ///     Fills the connectioncombobox with the proper connections.
        /// </summary>
        /// <param name="contentitem">The selected content.</param>
        private void FillConnectionComboBox(object contentitem)
        {
            var content = contentitem as OzContent;

            // Only connections that implement IOzHumanMessaging_Send are offered, each as an
            // option whose value is the connection ID.
            var connections = OzConnectionManager.Instance.Select().Where(x => x is IOzHumanMessaging_Send).Query();
            // When the job's own connection is among them, only that connection is marked and the
            // defaults below are not considered.
            var jobConnectionListed = connections.Any(c => c.ID == Value.Connection_ID);
            var anySelected = false;

            foreach (var con in connections)
            {
                var checkable = true;
                if (checkable)
                {
                    var found = Value.Connection_ID == con.ID;

                    var confcomm = OzConfigManager.Instance.Select<OzConf_Communication>("Communication settings");
                    // When the job's own connection is not listed, the first default e-mail, phone
                    // or SMS connection is marked as selected instead, so at most one option is
                    // marked.
                    if (!found && !jobConnectionListed && !anySelected)
                        if (confcomm.DefaultEmailConnection_ID == con.ID ||
                            confcomm.DefaultPhoneConnection_ID == con.ID || confcomm.DefaultSMSConnection_ID == con.ID)
                            found = true;
                    // Example: there are connections A, B and C, the job's connection is not
                    // listed, B is the default SMS connection and C is the default e-mail one. A
                    // stays unmarked, B is marked and sets anySelected, and C stays unmarked even
                    // though it is a default.
                    if (found)
                        anySelected = true;

                    var option = new OzGPC_Option(con.Name, con.ID, found);
                    option.Object = con;
                    _connection.AddOption(option);
                }
            }
        }

        /// <summary>
        ///     This overload doesn't parse anything, it always fails.
        /// </summary>
        /// <param name="request">The request object that comes from the ajax receiver.</param>
        /// <param name="sender">Sender gpc object, which make's the ajax request with the button and parameters.</param>
        /// <param name="from">The parameters to read the inputted values from. They are not read.</param>
        /// <param name="to">Always null.</param>
        /// <returns>Always false.</returns>
        public bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            to = null;
            return false;
        }

        /// <summary>
        /// The property tree item is ignored, so this call behaves exactly like SetValue(item).
        /// </summary>
        public void SetValue(object item, OzPropertyTreeItem ex)
        {
            SetValue(item);
        }

        /// <summary>
        /// Parsing succeeds only when all four fields are present and non-empty. The name is taken
        /// as posted, and the other three values are IDs resolved through their managers. The
        /// address book and content are stored as returned, but Connection_ID is read from the
        /// connection object. If that lookup yields null, reading its ID throws, and the catch
        /// reports false.
        /// </summary>
        public virtual bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from,
            object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
        {
            to = null;
            try
            {
                if (!ContainsParams(from, "DialerJobName", "DialerJobAddressBook", "DialerJobContent",
                        "DialerJobConnection"))
                    return false;
                var result = new OzDialerJobRequest();
                result.Name = from["DialerJobName"];
                var address = OzAddressbookManager.Instance[from["DialerJobAddressBook"]];
                result.AddressBook = address;
                var content = OzContentManager.Instance[from["DialerJobContent"]];
                result.ContentToDeliver = content;
                var connection = OzConnectionManager.Instance[from["DialerJobConnection"]];
                result.ConnectionDevice = connection;
                result.Connection_ID = connection.ID;
                to = result;
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Unused Interface Implementations

        /// <summary>
        /// IsDisposed is checked before the lock and again inside it, so when two callers race only
        /// one of them releases the controls. Each field is set to null after disposal, which is
        /// why ClearCombos tests the fields for null.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;
                if (_content != null)
                {
                    _content.OnInputValueChanged -= Content_OnChange;
                    _content.Dispose();
                    _content = null;
                }

                if (_addressBook != null)
                {
                    _addressBook.Dispose();
                    _addressBook = null;
                }

                if (_connection != null)
                {
                    _connection.Dispose();
                    _connection = null;
                }

                if (_name != null)
                {
                    _name.Dispose();
                    _name = null;
                }

                base.Dispose();
            }
        }

        public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
        {
        }

        #endregion

        #region Helper Functions

        private void ClearCombos()
        {
            if (_addressBook != null)
                _addressBook.Options.Clear();
            if (_content != null)
                _content.Options.Clear();
            if (_connection != null)
                _connection.Options.Clear();
        }

        /// <summary>
        /// Returns false at the first name that is missing or that maps to null or an empty string,
        /// and returns true when no names are given. For example, an empty posted DialerJobName
        /// makes TryParse fail.
        /// </summary>
        private bool ContainsParams(Dictionary<string, string> from, params string[] names)
        {
            foreach (var name in names)
                if (!from.ContainsKey(name) || string.IsNullOrEmpty(from[name]))
                    return false;
            return true;
        }

        #endregion
    }
}
