/*
 * Defines two address book kinds that take their contacts from other address books.
 * OzAddressbook_Combined keeps a persisted OzAddressBookCombinedList of chosen sources. A refresh
 * calls that list's Merge, and the list's OnMerged event hands back the merged contacts, which
 * replace the book's contents. Event subscriptions are not part of the data contract, so Init runs
 * both in the constructor and after deserialisation, and SafeDispose undoes them.
 * OzAddressBook_Copy instead copies once, when its AddressBookCopy form field is assigned, giving
 * each copied contact a new ID.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{

    [OzA_NiceTypeName("Combined address book", ShortName = "Combined"),
    OzA_Icon(@"OzAddressBook_Merge.svg", Mini16x16 = @"OzAddressBook_MergeMini.svg"),
    OzA_FormHeader(DescriptionLabel = "You may combine two or more existing address books. You can specify the whether to include or exclude addressbook entries. The combined addressbook will not have duplicate addresses even if the same member included twice."),
    OzA_Description("The combined addressbook is generated from other address books by including or excluding records."),
    DataContract(Name = "OzAddressBook_Combined", Namespace = "Ozeki")]
    public class OzAddressbook_Combined : OzAddressBook
    {

        /// <summary>
        /// Overrides Name only to attach attributes: the form text box, list column, combo option,
        /// descending sort and not-empty validator. Storage stays in the base class.
        /// </summary>
        [DataMember,
        OzA_NiceTypeName("Name"),
        OzA_Order(Direction = OzOrderDirection.Descending),
        OzA_Form("Name", Type = typeof(OzGPC_TextBox), TabPage = "General", Label = "Address book name", GroupBox = "Identification", Order = 0, Description = "Please provide a unique name for this address book"),
        OzA_List("Address book name"), OzA_ComboOption,
        OzA_Validator(typeof(OzValidator_NotEmpty))]
        public override string Name { get { return base.Name; } set { base.Name = value; } }

        /// <summary>
        /// The persisted selection of included and excluded source books, edited through a
        /// combined-list form control. SafeDispose sets it to null, so code touching it after
        /// disposal must check for null.
        /// </summary>
        [DataMember,
        OzA_Form("", Type = typeof(OzGPC_CombinedList<OzAddressBook, OzContact>), TabPage = "General", GroupBox = "Merge settings", CSSStyle = "width: 100%")]
        public OzAddressBookCombinedList SelectedItems { get; set; }


        /// <summary>
        /// Not a data member. Each read calls GetHelpGPC and so builds a new help tree.
        /// </summary>
        [OzA_Form("Help", Type = typeof(OzGPC_Container), Label = "", Order = 1001, CSSStyle = "width: 100%; max-width:407px;", TabPage = "Help")]
        public OzGPC Help
        {
            get
            {
                return GetHelpGPC();
            }
        }

        /// <summary>
        /// The list must exist before Init runs, because Init writes into it and subscribes to it.
        /// </summary>
        public OzAddressbook_Combined()
        {
            SelectedItems = new OzAddressBookCombinedList();
            Init();
        }
        /// <summary>
        /// Copies this book's ID into the list, sets IgnoreType to this class and subscribes the
        /// merge handler. Run it once per list instance, since each call adds another subscription.
        /// </summary>
        private void Init()
        {
            SelectedItems.ID = ID;
            SelectedItems.IgnoreType = typeof(OzAddressbook_Combined);
            SelectedItems.OnMerged += SelectedItems_OnMerged;
        }

        /// <summary>
        /// Marks the book as refreshable; Refreshing is the step that rebuilds it.
        /// </summary>
        public override bool IsRefreshable => true;

        /// <summary>
        /// Replaces the whole contents: it clears, wraps each merged contact in an OzContactDialer
        /// and adds it through base.Add, raising one Added update per contact. For example, a merge
        /// of 3 contacts raises 3 Added events, then one refresh-success notice. With no merged
        /// items the book ends up empty and still reports success.
        /// </summary>
        private void SelectedItems_OnMerged(object sender, CombinedItemsMergedArgs<OzContact> e)
        {
            this.Clear();
            foreach (var i in e.Items)
            {
                var m = new OzContactDialer(i);
                base.Add(m);
                CallOnUpdated(OzUpdateEventType.Added);
            }

            CallOnRefreshSuccess("Refresh Succeed.");
        }

        /// <summary>
        /// The merge result is not returned here; it arrives through OnMerged, and
        /// SelectedItems_OnMerged is where the success notice is raised.
        /// </summary>
        protected override void Refreshing()
        {
            SelectedItems.Merge();
        }

        /// <summary>
        /// Base deserialisation runs first, then Init restores the list ID and the event
        /// subscription that the data contract does not carry.
        /// </summary>
        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            Init();
        }

        /// <summary>
        /// Unsubscribes before disposing the list, so the disposed list keeps no handler pointing
        /// at this book. Nulling it makes a repeated call skip this block. Base cleanup runs last.
        /// </summary>
        protected override void SafeDispose()
        {
            if (SelectedItems != null)
            {
                SelectedItems.OnMerged -= SelectedItems_OnMerged;
                SelectedItems.Dispose();
                SelectedItems = null;
            }
            base.SafeDispose();
        }

        /// <summary>
        /// Follows the same pattern as the other help panels: a bold title and online-help label,
        /// then include and exclude sections, each with a heading, a left-aligned description and a
        /// screenshot. Add order is display order.
        /// </summary>
        public override OzGPC GetHelpGPC()
        {
            var containerCommon = new OzGPC_List();
            var labelFeatureTitle = new OzGPC_Label("Combining multiple Address books");
            labelFeatureTitle.CSS.Text.FontWeight = OzFontWeight.Bold;
            labelFeatureTitle.CSSUpdate();

            var labelTutorial = new OzGPC_Label("For detailed information on how to use this addressbook type, please visit the following link: <a href='http://www.ozeki.example/index.php?owpn=1513' target=_blank>Online help</a>");

            var labelIncludeAddressBook = new OzGPC_Label("Include Address books");
            labelIncludeAddressBook.CSS.Text.FontSize = "16px";
            labelIncludeAddressBook.CSS.Text.FontWeight = OzFontWeight.Bold;
            labelIncludeAddressBook.CSSUpdate();
            var labelIncludeAddressBookDesc = new OzGPC_Label("Select address books to combine address book contacts. If multiple contact's main attributes are equal (name, phone and e-mail) then that contact will only be added once to the combined address book.");
            labelIncludeAddressBookDesc.CSS.Text.TextAlign = TextAlign.Left;
            labelIncludeAddressBookDesc.CSSUpdate();
            var imgIncludeAddressBook = new OzGPC_Image("Images/Combine/Include_AddressBooks.png");
            imgIncludeAddressBook.CSS.Box.MaxWidth = "100%";
            imgIncludeAddressBook.CSS.Border.Border = "1px solid #cecece";
            imgIncludeAddressBook.CSSUpdate();

            var labelExcludeAddressBook = new OzGPC_Label("Exclude Address books");
            labelExcludeAddressBook.CSS.Text.FontSize = "16px";
            labelExcludeAddressBook.CSS.Text.FontWeight = OzFontWeight.Bold;
            labelExcludeAddressBook.CSSUpdate();
            var labelExcludeAddressBookDesc = new OzGPC_Label("Select address books to combine address book contacts. If only one attribute (name, phone or e-mail) is equal in multiple contacts then that contact will not be added to the combined address book.");
            labelExcludeAddressBookDesc.CSS.Text.TextAlign = TextAlign.Left;
            labelExcludeAddressBookDesc.CSSUpdate();
            var imgExcludeAddressBook = new OzGPC_Image("Images/Combine/Exclude_AddressBooks.png");
            imgExcludeAddressBook.CSS.Box.MaxWidth = "100%";
            imgExcludeAddressBook.CSS.Border.Border = "1px solid #cecece";
            imgExcludeAddressBook.CSS.Box.MarginBottom = "12px";
            imgExcludeAddressBook.CSSUpdate();

            containerCommon.Add(labelFeatureTitle);
            containerCommon.Add(labelTutorial);
            containerCommon.Add(labelIncludeAddressBook);
            containerCommon.Add(labelIncludeAddressBookDesc);
            containerCommon.Add(imgIncludeAddressBook);
            containerCommon.Add(labelExcludeAddressBook);
            containerCommon.Add(labelExcludeAddressBookDesc);
            containerCommon.Add(imgExcludeAddressBook);

            return containerCommon;
        }

    }

    /// <summary>
    /// Makes a snapshot copy: picking a source in the form triggers an immediate copy, and the book
    /// keeps no field pointing at the source afterwards.
    /// </summary>
    [OzA_NiceTypeName("Address book copy", ShortName = "Copy"),
    OzA_Icon(@"OzAddressBook_Copy.svg", Mini16x16 = @"OzAddressBook_CopyMini.svg"),
    DataContract(Name = @"OzAddressBook_Copy.svg", Namespace = "Ozeki"),
    OzA_FormHeader(DescriptionLabel = "Make a copy of an already existing address book by selecting the source address book. It is useful if you would like to make changes and also keep the original one.", ButtonType = OzButtonSet.OkCancel),
    OzA_Description("Use this address book type if you would like to make a copy from an already existing address book.")]
    public class OzAddressBook_Copy : OzAddressBook
    {
        /// <summary>
        /// Same attribute bundle as the combined book's Name, plus an SQL column marked not-null.
        /// </summary>
        [DataMember,
        OzA_SQLColumn("Name", NotNull = true),
        OzA_NiceTypeName("Name"),
        OzA_Order(Direction = OzOrderDirection.Descending),
        OzA_Form("Name", Type = typeof(OzGPC_TextBox), Label = "Address book name", GroupBox = "Identification", TabPage = "General", Description = "Please provide a unique name for this address book"),
        OzA_List("Address book name"), OzA_ComboOption,
        OzA_Validator(typeof(OzValidator_NotEmpty))]
        public override string Name { get { return base.Name; } set { base.Name = value; } }

        /// <summary>
        /// Form-bound but not a data member. The getter returns this book itself, and assigning a
        /// source book copies its contacts into this one instead of storing the reference.
        /// </summary>
        [OzA_Form("AddressBookCopy", Type = typeof(OzGPC_ComboBoxAddressBook), Label = "Address books", GroupBox = "Source", TabPage = "General", Order = 1, Description = "Please select the address book you would like to copy."),
        OzA_List("AddressBook Copy")]
        public OzAddressBook AddressBookCopy
        {
            get
            {
                return this;
            }
            set
            {
                Copy(value);
            }
        }

        public OzAddressBook_Copy() { }

        /// <summary>
        /// Clears first, so a second assignment replaces the contents instead of appending. Each
        /// source item's M is forked into an OzContact and given a new ID by CreateNewID before
        /// wrapping, so copied entries do not reuse the source's IDs. A source with 5 contacts
        /// leaves this book with those 5.
        /// </summary>
        private void Copy(OzAddressBook copy)
        {
            Clear();
            foreach (var i in copy.Select().Query())
            {
                var m = new OzContactDialer(i.M.Fork<OzContact>());
                m.CreateNewID();
                this.Add(m);
            }
        }


        [OzA_Form("Help", Type = typeof(OzGPC_Container), Label = "", Order = 1001, CSSStyle = "width: 100%; max-width:407px;", TabPage = "Help")]
        public OzGPC Help
        {
            get
            {
                return GetHelpGPC();
            }
        }

        /// <summary>
        /// Builds a title and an online-help label, then heading and screenshot pairs for the copy
        /// step and for its expected result.
        /// </summary>
        public override OzGPC GetHelpGPC()
        {
            var containerCommon = new OzGPC_List();
            var labelFeatureTitle = new OzGPC_Label("Copying an Address book");
            labelFeatureTitle.CSS.Text.FontWeight = OzFontWeight.Bold;
            labelFeatureTitle.CSSUpdate();

            var labelTutorial = new OzGPC_Label("For detailed information on how to use this addressbook type, please visit the following link: <a href='http://www.ozeki.example/index.php?owpn=1514' target=_blank >Online help</a>");

            var labelCopyAddrBook = new OzGPC_Label("Copy a selected Address book");
            labelCopyAddrBook.CSS.Text.FontSize = "16px";
            labelCopyAddrBook.CSS.Text.FontWeight = OzFontWeight.Bold;
            labelCopyAddrBook.CSSUpdate();
            var imgCopyAddrBook = new OzGPC_Image("Images/Copy/Copy_AddressBook.png");
            imgCopyAddrBook.CSS.Box.MaxWidth = "100%";
            imgCopyAddrBook.CSS.Border.Border = "1px solid #cecece";
            imgCopyAddrBook.CSSUpdate();

            var labelCopyAddrBookResult = new OzGPC_Label("The result you should see:");
            labelCopyAddrBookResult.CSS.Text.FontSize = "16px";
            labelCopyAddrBookResult.CSS.Text.FontWeight = OzFontWeight.Bold;
            labelCopyAddrBookResult.CSSUpdate();
            var imgCopyAddrBookResult = new OzGPC_Image("Images/Copy/Copied_AddressBook.png");
            imgCopyAddrBookResult.CSS.Box.MaxWidth = "100%";
            imgCopyAddrBookResult.CSS.Border.Border = "1px solid #cecece";
            imgCopyAddrBookResult.CSS.Box.MarginBottom = "12px";
            imgCopyAddrBookResult.CSSUpdate();

            containerCommon.Add(labelFeatureTitle);
            containerCommon.Add(labelTutorial);
            containerCommon.Add(labelCopyAddrBook);
            containerCommon.Add(imgCopyAddrBook);
            containerCommon.Add(labelCopyAddrBookResult);
            containerCommon.Add(imgCopyAddrBookResult);

            return containerCommon;
        }
    }
}
