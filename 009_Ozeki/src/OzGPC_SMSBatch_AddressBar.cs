/*
 * Builds the sender and recipient bar above the SMS batch editor and turns a chosen address book
 * into a table of contacts. DisplayAddressBar creates a 'From' part and a 'To' part. The 'From'
 * part is filled from the sender ID power, the user's stored sender IDs or a free text box. The
 * 'To' part is either a combo of column headers or a phone number editor with an optional address
 * book picker. Picking an address book reads its contacts, splits each name into first and last
 * name, and raises OnAddressBookLoaded with the table. GetSenderID reads back whichever sender
 * control was built, so it needs DisplayAddressBar to have run first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;



namespace Ozeki
{
	internal class OzGPC_SMSBatch_AddressBar : OzGPC_Container
	{
        /// <summary>
        /// Leading words removed from a full name before the first name is taken; each is matched
        /// case-insensitively at the start of the name, followed by any number of dots and then a
        /// space.
        /// </summary>
        private static readonly string[] prefixes = new string[]
        {
        "de",
        "van",
        "van de",
        "van der",
        "van den",
        "te",
        "ter",
        "ten",
        "mr",
        "mrs",
        "ms",
        "dr",
        "miss",
        "sir",
        "madam",
        "mayor",
        "president",
        "jr"
        };

        /// <summary>
        /// Trailing words removed before the last name is taken; each must come after a space at
        /// the end of the name, with any number of dots after it.
        /// </summary>
        private static readonly string[] suffixes = new string[]
        {
        "jr",
        "sr",
        "i",
        "ii",
        "iii",
        "iv",
        "v",
        "vi",
        "vii",
        "viii",
        "ix",
        "x",
        "xi",
        "xii",
        "xiii",
        "xiv",
        "xv"
        };

        #region fields
        OzGPC_List _recipientIDDisplay;
        public OzGPC_ComboBox<string> PhoneNumberCombo;
        public OzGPC_PhoneNumberEditor PhoneNumberTextBox;
        private OzAddressbookManager _addressbookManagerCache;
        /// <summary>
        /// Tracks which of the phone editor and the address book combo is shown; it starts false,
        /// matching the combo being hidden when it is created.
        /// </summary>
        private bool _addressBookComboVisible;
        public OzGPC_ComboBox<string> ComboAddressBook;

        bool senderIDInCombo;
        private OzGPC_List _senderIDDisplay;
        /// <summary>
        /// Records which sender control was built, so GetSenderID knows where to read; left unset,
        /// it holds TextBox, the enum's first value.
        /// </summary>
        private OzGPC_SMSBatch_AddressBar.OzSenderIDSource senderIDSource;
        private OzGPC_TextBox _senderIDTextBox;
        private OzGPC_ComboBox<string> _senderIDCombo;
        private OzGPC_Label _senderIDLabel;
        /// <summary>
        /// Its ID keys the address book and sender ID managers, and its PowerHost is checked for a
        /// sender ID power.
        /// </summary>
        private OzC C;
        public string fontSize;
        #endregion fields


        /// <summary>
        /// Raised with the contacts table and the address book's name once a picked book turns out
        /// to have at least one contact.
        /// </summary>
        public event EventHandler<OzEventArgs<DataTable, string>> OnAddressBookLoaded;


        private enum OzSenderIDSource
        {
            TextBox,
            Combo,
            Label
        }

        /// <summary>
        /// Looks the book up by exact name and uses the first match; nothing happens when the name
        /// is empty or no book matches.
        /// </summary>
        private void ComboAddressBook_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<string> e)
        {
            string addressBookName = e.Item;
            if (string.IsNullOrEmpty(addressBookName))
            {
                return;
            }

            var addressBooks = GetAddressBookManager().Select().Where(x => x.Name == addressBookName).Query().ToList();

            if (addressBooks.Count == 0)
            {
                return;
            }

            createDataSet(addressBooks[0]);
        }

        /// <summary>
        /// Builds a five-column table whose first row repeats the column names, then adds one row
        /// per contact that has a phone number. A book with no contacts raises no event, but a book
        /// whose contacts all lack phone numbers still raises it, with only the header row.
        /// </summary>
        private void createDataSet(OzAddressBook abook)
        {
            var contacts = abook.Select().Query().ToList();

            if (contacts.Count == 0)
            {
                return;
            }

            var dataset = new DataTable();
            dataset.Columns.Add("Full name", typeof(string));
            dataset.Columns.Add("First name", typeof(string));
            dataset.Columns.Add("Last name", typeof(string));
            dataset.Columns.Add("Phone", typeof(string));
            dataset.Columns.Add("Email", typeof(string));

            // header row
            dataset.Rows.Add(new object[] { "Full name", "First name", "Last name", "Phone", "Email" });

            foreach (var contact in contacts)
            {
                if (string.IsNullOrEmpty(contact.PhoneNumber))
                {
                    continue;
                }

                // Null names and emails become empty strings, so cells never hold null; the phone
                // needs no null check because contacts without one were skipped above.
                var fullname = contact.Name == null ? "" : contact.Name.Trim();
                var phone = contact.PhoneNumber.Trim();
                var email = contact.Email == null ? "" : contact.Email.Trim();
                string firstname, lastname;
                getFirstAndLastName(fullname, out firstname, out lastname);
                dataset.Rows.Add(new object[] { fullname, firstname, lastname, phone, email });
            }

            CallOnAddressBookLoaded(dataset, abook.Name);
        }

        private void CallOnAddressBookLoaded(DataTable dataSet, string abookname)
        {
            EventHandler<OzEventArgs<DataTable, string>> onAddressBookLoaded = OnAddressBookLoaded;
            if (onAddressBookLoaded == null)
                return;

            onAddressBookLoaded.Raise<OzEventArgs<DataTable, string>>( this, new OzEventArgs<DataTable, string>(dataSet, abookname), null);
        }

        /// <summary>
        /// Example: 'Dr. John Smith Jr.' loses 'Dr. ' and ' Jr.', leaving 'John Smith', so the
        /// first name is John and the last is Smith. 'Dr. Smith' becomes 'Smith', which is then
        /// both first and last name. A name with no space is returned whole as the first name, with
        /// an empty last name.
        /// </summary>
        void getFirstAndLastName(string name, out string firstname, out string lastname)
        {
            firstname = name;
            lastname = "";
            if (name.Contains(" ") == false)
            {
                return;
            }

            foreach (var prefix in prefixes)
            {
                name = Regex.Replace(name, "^" + prefix + "[.]* ", "", RegexOptions.IgnoreCase);
            }

            foreach (var suffix in suffixes)
            {
                name = Regex.Replace(name, " " + suffix + "[.]*$", "", RegexOptions.IgnoreCase);
            }

            var names = name.Split(' ');
            firstname = names[0];
            lastname = names[names.Length - 1];
        }


        /// <summary>
        /// Shows a combo of the given column headers when there are any, otherwise the phone number
        /// editor; on the combo path, PhoneNumberTextBox and ComboAddressBook are never created.
        /// </summary>
        private OzGPC createRecipientInput(string[] options)
        {
            _recipientIDDisplay = new OzGPC_List();
            _recipientIDDisplay.Orientation = OzListItemType.Vertical;
            _recipientIDDisplay.ItemDistance = "10px";
            _recipientIDDisplay.CSS.Box.Display = BoxDisplay.Block;
            _recipientIDDisplay.CSS.Box.Width = "300px";
            _recipientIDDisplay.CSSUpdate();
            // 'To' label
            var lblTo = new OzGPC_Label("To:");
            lblTo.CSS.Box.Width = "45px";
            lblTo.CSSUpdate();
            _recipientIDDisplay.Add(lblTo);

            if (options != null && options.Length > 0)
            {
                PhoneNumberCombo = createComboFromExcel(options);
                _recipientIDDisplay.Add(PhoneNumberCombo);
            }
            else // display text box
            {
                var phoneBox = createNumberEditor();
                _recipientIDDisplay.Add(phoneBox);
            }

            return _recipientIDDisplay;
        }

        private OzGPC_ComboBox<string> createComboFromExcel(string[] options)
        {
            var comboColumnName = new OzGPC_ComboBox<string>("PhoneNumber", default(string));
            comboColumnName.CSS.Text.FontSize = "20px";
            comboColumnName.CSS.Box.Width = "200px";
            comboColumnName.CSS.Box.MarginLeft = "25px";
            comboColumnName.CSSUpdate();
            comboColumnName.AddOptions(options);
            // Preselects the first option, which exists because this method is only reached with
            // at least one header.
            comboColumnName.SelectedIndex = 0;
            return comboColumnName;
        }

        /// <summary>
        /// Resolves the address book manager for C's ID once and keeps it for later lookups.
        /// </summary>
        OzItemManager<OzAddressBook> GetAddressBookManager()
        {
            if (_addressbookManagerCache == null)
            {
                _addressbookManagerCache = OzAddressbookManager.FindOrCreateAddressbookManager(C.ID);
            }

            return _addressbookManagerCache;
        }

        /// <summary>
        /// The address book combo and its toggle image are added only when the user has at least
        /// one address book; otherwise the editor stands alone.
        /// </summary>
        private OzGPC createNumberEditor()
        {
            var list = new OzGPC_List();
            list.ItemDistance = "5px";
            list.Orientation = OzListItemType.Vertical;

            var editorbox = createPhoneNumberEditorTextBox();
            list.Add(editorbox);

            OzGPC_ComboBox<string> comboAddressBook;
            var hasComboAddressBooks = createComboAddressbooks(out comboAddressBook);
            if (!hasComboAddressBooks)
            {
                return list;
            }

            list.Add(comboAddressBook);
            var button = switchToAddressBookBtn();
            list.Add(button);
            return list;
        }

        private OzGPC switchToAddressBookBtn()
        {
            var img = (OzGPC)new OzGPC_Image("img_addressbook.svg");
            img.CSS.Box.Height = "24px";
            img.CSS.Box.Width = "24px";
            img.CSSUpdate();
            img.JS.Script.InitScript(OzScriptType.OnClick);
            img.JS.OnClick += addressBookShow_OnClick;

            return img;
        }

        /// <summary>
        /// Swaps visibility between the phone editor and the address book combo so only one shows
        /// at a time. Both controls exist here because createNumberEditor adds the toggle image
        /// only together with the combo.
        /// </summary>
        private void addressBookShow_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (_addressBookComboVisible)
            {
                _addressBookComboVisible = false;
                ComboAddressBook.CSS.Box.Display = BoxDisplay.None;
                PhoneNumberTextBox.CSS.Box.Display = BoxDisplay.Block;
            }
            else
            {
                _addressBookComboVisible = true;
                ComboAddressBook.CSS.Box.Display = BoxDisplay.Inline;
                PhoneNumberTextBox.CSS.Box.Display = BoxDisplay.None;
            }

            ComboAddressBook.CSSUpdate();
            PhoneNumberTextBox.CSSUpdate();

            ComboAddressBook.Refresh();
            PhoneNumberTextBox.Refresh();
        }

        /// <summary>
        /// Collects the names of all address books. The placeholder option is added first, so the
        /// real books start at index 1, and the combo starts hidden until the toggle image reveals
        /// it.
        /// </summary>
        private bool createComboAddressbooks(out OzGPC_ComboBox<string> combo)
        {
            var addressBooks = GetAddressBookManager().Select().Query();
            var contacts = addressBooks.Select(x => x.Name).ToList();

            if (contacts.Count == 0)
            {
                combo = null;
                return false;
            }

            ComboAddressBook = new OzGPC_ComboBox<string>("AddressBook", default(string));
            ComboAddressBook.CSS.Text.FontSize = "20px";
            ComboAddressBook.CSS.Box.Width = "200px";
            ComboAddressBook.CSS.Box.MarginLeft = "25px";
            ComboAddressBook.CSS.Box.Display = BoxDisplay.None;
            ComboAddressBook.CSSUpdate();
            ComboAddressBook.AddOption(" - Use address book - ");
            ComboAddressBook.AddOptions(contacts);
            ComboAddressBook.OnInputValueChanged += ComboAddressBook_OnInputValueChanged;
            combo = ComboAddressBook;
            return true;
        }

        private OzGPC createPhoneNumberEditorTextBox()
        {
            PhoneNumberTextBox = new OzGPC_PhoneNumberEditor("", "+36 20 555 6666");
            PhoneNumberTextBox.Model.PhoneBox.Placeholder = "Phone number";
            PhoneNumberTextBox.CSS.Text.FontSize = "20px";
            PhoneNumberTextBox.CSS.Box.Width = "215px";
            PhoneNumberTextBox.Model.PhoneBox.CSS.Box.Width = "200px";
            PhoneNumberTextBox.Model.PhoneBox.CSS.Box.MaxWidth = "200px";
            PhoneNumberTextBox.Model.PhoneBox.CSSUpdate();
            PhoneNumberTextBox.CSSUpdate();
            return PhoneNumberTextBox;
        }

        private OzGPC createSenderIDInput(out int optionCount)
        {
            _senderIDDisplay = new OzGPC_List();
            _senderIDDisplay.Orientation = OzListItemType.Vertical;
            _senderIDDisplay.ItemDistance = "10px";
            _senderIDDisplay.CSS.Box.Display = BoxDisplay.Inline;
            _senderIDDisplay.CSSUpdate();
            // 'From' label
            var lblFrom = new OzGPC_Label("From:");
            lblFrom.CSS.Box.Width = "60px";
            lblFrom.CSSUpdate();
            _senderIDDisplay.Add(lblFrom);
            var sender = createSenderIDComboFromSenderIDManager(out optionCount);
            _senderIDDisplay.Add(sender);

            return _senderIDDisplay;
        }

        /// <summary>
        /// Sender ID priority: a power list with entries wins. Otherwise the user's stored sender
        /// IDs fill a combo, and with none stored a free text box is shown. optionCount is the
        /// number of stored IDs, or 0 when the power supplied the control.
        /// </summary>
        private OzGPC createSenderIDComboFromSenderIDManager(out int optionCount)
        {
            // create Sender ID comboBox from Power object
            var senderIDComboFromPower = createSenderIDFromPower(out optionCount);
            if (senderIDComboFromPower != null)
            {
                return senderIDComboFromPower;
            }

            var senderidManager = OzSMSSenderIDManager.FindOrCreateSenderIDManager(C.ID);
            var mus = senderidManager.Select().Query().ToList();
            optionCount = mus.Count;
            if (optionCount > 0)
            {
                senderIDSource = OzGPC_SMSBatch_AddressBar.OzSenderIDSource.Combo;
                var sids = senderidManager.Select(x => x.SenderID).ToList();
                return createSenderIDCombo(sids);
            }
            else
            {
                senderIDSource = OzGPC_SMSBatch_AddressBar.OzSenderIDSource.TextBox;
                return createSenderIDTextBox();
            }
        }

        /// <summary>
        /// One power sender ID is shown as a fixed label, and two or more as a combo. A missing
        /// power or an empty list returns null, so the caller falls back to stored IDs.
        /// </summary>
        private OzGPC createSenderIDFromPower(out int optionCount)
        {
            optionCount = 0;
            if (C.PowerHost.HasPower<OzPowerSenderID>() == false)
            {
                return null;
            }
            var senderIDs = C.PowerHost.GetPower<OzPowerSenderID>().GetAddressList();
            if (senderIDs.Count == 0)
            {
                return null;
            }

            if (senderIDs.Count == 1)
            {
                this.senderIDSource = OzSenderIDSource.Label;
                // createSenderIDLabel stores the label in _senderIDLabel, which is returned here
                // and read later by GetSenderID.
                createSenderIDLabel(senderIDs[0].ToString());
                return _senderIDLabel;
            }

            this.senderIDSource = OzGPC_SMSBatch_AddressBar.OzSenderIDSource.Combo;
            return createSenderIDCombo(senderIDs);
        }

        private OzGPC createSenderIDLabel(string text)
        {
            _senderIDLabel = new OzGPC_Label();
            _senderIDLabel.CSS.Box.Width = "200px";
            _senderIDLabel.CSS.Text.FontSize = "20px";
            _senderIDLabel.CSSUpdate();
            _senderIDLabel.Text = text;
            return _senderIDLabel;
        }

        private OzGPC createSenderIDCombo(List<string> options)
        {
            _senderIDCombo = new OzGPC_ComboBox<string>("SenderID", default(string));
            _senderIDCombo.CSS.Box.Width = "200px";
            _senderIDCombo.CSS.Text.FontSize = "20px";
            _senderIDCombo.CSSUpdate();
            foreach (var senderID in options)
            {
                // The display text goes through HtmlSpecialChars, while the option value stays the
                // raw sender ID, which is what GetSenderID returns.
                var text = CyneTraStrings.HtmlSpecialChars(senderID);
                _senderIDCombo.AddOption(text, senderID);
            }

            return _senderIDCombo;
        }

        private OzGPC createSenderIDTextBox()
        {
            _senderIDTextBox = new OzGPC_TextBox();
            _senderIDTextBox.Placeholder = "Number of text";
            _senderIDTextBox.CSS.Text.FontSize = "20px";
            _senderIDTextBox.CSSUpdate();
            return _senderIDTextBox;
        }

        /// <summary> Gets sender number. </summary>
        ///
        /// <returns>	The sender number. </returns>
        public string GetSenderID()
        {
            // Reads from whichever control senderIDSource names; for a combo this is the selected
            // option's value, not its display text.
            if (senderIDSource == OzGPC_SMSBatch_AddressBar.OzSenderIDSource.Label)
            {
                return _senderIDLabel.Text;
            }
            if (senderIDSource == OzGPC_SMSBatch_AddressBar.OzSenderIDSource.Combo)
            {
                return _senderIDCombo.SelectedOption.Value;
            }
            return _senderIDTextBox.Value;
        }

        /// <summary> Constructor. </summary>
        ///
        /// <param name="c">	The C. </param>
        public OzGPC_SMSBatch_AddressBar(OzC c)
        {
            // Keeps C for the manager lookups and the power check; no child controls exist until
            // DisplayAddressBar runs.
            C = c;
            fontSize = "20px";
            this.CSS.Box.Width = "100%";
            CSSUpdate();
        }

        /// <summary> Displays the address bar.
        /// 
        /// Sender ID sources:
        /// 1. For 1 specified sender id use a label
        /// 2. If no data available display text box to write sender id
        /// 3. If we have sender IDs in powers display them in combobox
        /// 4. If we have sender ID in Sender ID manager display them in combobox</summary>
        ///
        public void DisplayAddressBar(string[] columnHeaders)
        {
            var list = new OzGPC_List();
            list.Orientation = OzListItemType.Horizontal;
            list.ItemDistance = "10px";
            list.CSS.Box.Padding = "10px";
            list.CSS.Box.Width = "100%";
            list.CSS.Background.ColorStr = OzAppSMSMessenger.ColorEditorBackground;
            list.CSSUpdate();

            // create Sender ID component
            var senderID = createSenderIDInput(out var optionCount);
            list.Add(senderID);

            // create 'To' label and Recipient ID component
            var recipient = createRecipientInput(columnHeaders);
            list.Add(recipient);

            // Assigning Content swaps in the new bar; another call rebuilds both parts, and the
            // sender and recipient fields then refer to the new controls.
            Content = list;

            Refresh();
        }
    }
}
