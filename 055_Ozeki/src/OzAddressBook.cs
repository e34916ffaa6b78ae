/*
 * Defines the address book, an ordered container of contacts that stores itself in its own folder
 * under AppData and loads in the background, plus the address-count limitation. The constructor
 * and deserialization both run Init, which sets the log source and attaches the book-limit
 * constraint. Updates and deletions call MakePersistent again, and Select waits for loading to
 * finish. Refresh records a count message, runs the overridable Refreshing hook and stamps the
 * refresh date. Subclasses report outcomes through CallOnRefreshSuccess or CallOnRefreshFailed,
 * which render a popup to HTML and pass it in OnRefreshed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Address book")]
    [OzA_TypeDescription(BaseType = true)]
    [DataContract(Name = "OzAddressBook", Namespace = "Ozeki")]
    [OzA_ListHeader]
    [OzA_FormHeader(ButtonType = OzButtonSet.OkCancel,
                    DisplayStyle = OzFormStyle.FullForm,
                    DescriptionLabel = "You must define a unique name for each address book. After you have created an address book you will be presentedwith the option to add contact details.")]
    [OzA_Description("In this page you can create or import address books.\r\n" +
                     "                You can setup multiple address books and keep them up to date. " +
                     "They can be imported from various sources, such as text files, Excel files, SQL databases or LDAP directories.\r\n" +
                     "                You can also enter contact details manually.", DescriptionTitle = "Address Books")]
    [OzA_SQLTable("Addressbook")]
    [KnownType("GetKnownTypes")]
    public class OzAddressBook : OzItemManagerOrdered<OzContact>, IOzUpdateNotification, IOzTabpageProvider, IOzConfigProvider
    {
        /// <summary>
        /// Column names shared by list attributes and change notifications; the Name setter raises
        /// its change under ListName_AddressbookName, which is also the list column of TypeAndName.
        /// </summary>
        public const string ListName_AddressbookName = "Addressbook name";
        public const string ListName_Contacts = "Contacts";
        #region common

        /// <summary>
        /// Collects the types derived from OzAddressBook once per process; GetKnownTypes later
        /// extends this array with the contact types.
        /// </summary>
        static OzAddressBook()
        {
            _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzAddressBook), false);
        }

        /// <summary>
        /// Saves the book again when it is updated or deleted, passing the address-book app; every
        /// event type returns true.
        /// </summary>
        protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
            if(type == OzUpdateEventType.Updated || type == OzUpdateEventType.Deleted)
            {
                this.MakePersistent(OzAppAddressBook.Instance);
            }
            return true;
        }

        /// <summary>
        /// Builds the storage folder AppData/&lt;valid file name of the base-type
        /// path&gt;/&lt;ID&gt; with the file prefix abook_, so each book type and ID gets its own
        /// folder, and sets loading to happen in the background.
        /// </summary>
        public override void MakePersistent(OzApp app)
        {
            string baseTypeString = GetBaseTypePath(GetType(), typeof(OzAddressBook));
            OzPersistenceFileConfig config =
                new OzPersistenceFileConfig(Path.Combine("AppData", CyneTraStrings.MakeValidFileName(baseTypeString), ID), "abook_");
            config.LoadInBackground = true;
            base.MakePersistent(config);
        }

        /// <summary>
        /// Blocks until loading has completed, because persistence loads in the background, so the
        /// query does not run on a partly loaded book.
        /// </summary>
        public override OzQuery<OzContact> Select()
        {
            WaitForLoadCompleted();
            return base.Select();
        }
        /// <summary>
        /// Returns a folder-style path of type names from the hierarchy between from and to, or
        /// null when from does not derive from to or the hierarchy list is empty. The list is
        /// walked from its last entry to its first, and each type is named by its OzA_NiceTypeName
        /// if it has one. Example: the list [X, OzAddressBook] gives "Address book" and then X's
        /// nice name, joined by Path.Combine.
        /// </summary>
        private string GetBaseTypePath(Type from, Type to)
        {
            if(!to.IsAssignableFrom(from))
            {
                return null;
            }
            List<Type> ret = OzReflection.GetRecursiveTypes(from, to);
            if(ret == null || ret.Count < 1)
            {
                return null;
            }

            string ret_s = "";
            for(int i = ret.Count - 1; i >= 0; i--)
            {
                string typeName = ret[i].Name;
                var nameAttrib = OzEntityDescription.Create(ret[i]).GetCustomAttribute(typeof(OzA_NiceTypeName)) as OzA_NiceTypeName;
                if(nameAttrib != null)
                {
                    typeName = nameAttrib.Name;
                }
                // When two types met one after the other carry the same name, only one folder is
                // added for them.
                if(!ret_s.EndsWith(typeName))
                {
                    ret_s = Path.Combine(ret_s, typeName);
                }
            }

            return ret_s;
        }

        [OzA_NiceTypeName("Name")]
        [OzA_Form("Name",
            Label = "Addressbook name",
            GroupBox = "Identification",
            Description = "Please provide a unique name for this address book")]
        [OzA_ComboOption]
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Details_ControlTable("Name", Name = "Addressbook name", Section = "AddressBook")]
        public override string Name
        {
            get { return base.Name; }
            set
            {
                base.Name = value;
                CallOnPropertyChanged(ListName_AddressbookName);
            }
        }

        /// <summary>
        /// TypeAndName and ButtonContacts return the book itself, so their list cell controls
        /// receive the whole book rather than a single value; the list is ordered ascending by this
        /// column.
        /// </summary>
        [OzA_List("Addressbook name", Type = typeof(OzGPC_TypeAndNameContainer))]
        [OzA_Order(Direction = OzOrderDirection.Ascending)]
        public OzAddressBook TypeAndName
        {
            get { return this; }
        }
        [OzA_List("Contacts", Type = typeof(OzGPC_AddressBookDetailsButton), Order = 100)]
        public OzAddressBook ButtonContacts
        {
            get { return this; }
        }
        [OzA_Details_ControlTable("Type", Section = "AddressBook")]
        public string Type
        {
            get
            {
                return EntityDescription.NiceTypeName;
            }
        }
        [DataMember]
        [OzA_Details_ControlTable("Created", Section = "AddressBook")]
        public DateTime CreationDate { get; set; }

        [OzA_Details_ControlTable("Number of contacts", Name = "Items", Section = "AddressBook")]
        public override int Count
        {
            get
            {
                return base.Count;
            }
        }

        DateTime _lastrefreshdate;
        [DataMember]
        [OzA_Details_ControlTable("LastRefreshDate", Label = "Last refresh", Section = "Source")]
        public DateTime LastRefreshDate
        {
            get
            {
                // Books that cannot be refreshed always report DateTime.MinValue, whatever value
                // is stored in the field.
                if (IsRefreshable)
                {
                    return _lastrefreshdate;
                }

                return DateTime.MinValue;
            }
            set
            {
                // Notifies only on an actual change, so assigning an equal value raises no
                // property event.
                if(_lastrefreshdate!=value)
                {
                    _lastrefreshdate = value;
                    CallOnPropertyChanged("LastRefreshDate");
                }
            }
        }

        /// <summary>
        /// A get-only auto property with no initializer, so it is false here and is true only in
        /// subclasses that override it; LastRefreshDate and RefreshButt depend on it.
        /// </summary>
        public virtual bool IsRefreshable
        {
            get;
        }

        [DataMember]
        [OzA_Details_ControlTable("Owner", Section = "AddressBook")]
        public string Owner { get; set; }

        [OzA_Details_ControlTable("Update", Type = typeof(OzGPC_RefreshAndLoadingButton), Section = "Source")]
        [OzA_List("Refresh", Type = typeof(OzGPC_RefreshAndLoadingButton), Order = 8000, Width = "150px")]
        public OzAddressBook RefreshButt
        {
            get
            {
                // Non-refreshable books return null, so the Refresh column and the Update control
                // receive no book.
                if(IsRefreshable)
                    return this;
                return null;
            }
        }

        /// <summary>
        /// Set once GetKnownTypes has merged the base contact types into _knownTypes, so the merge
        /// happens only on the first call.
        /// </summary>
        private static bool _flag;

        [DataMember]
        public bool Private { get; set; }

        public virtual OzGPC GetHelpGPC()
        {
            return null;
        }

        private static Type[] _knownTypes;

        [OzA_DoNotObfuscate]
        private static Type[] GetKnownTypes()
        {
            if(!_flag)
            {
                Type[] baseTypes = new Type[]
                {
                    typeof(OzContact),
                    typeof(OzContactDialer),
                };

                Type[] k = new Type[_knownTypes.Length + baseTypes.Length];
                baseTypes.CopyTo(k, 0); _knownTypes.CopyTo(k, baseTypes.Length);
                _knownTypes = k;
                _flag = true;
            }

            return _knownTypes;
        }

        public override string ToString()
        {
            return Name;
        }
        #endregion
        #region Refresh

        /// <summary>
        /// The count message is built before Refreshing runs, so it reports the number of contacts
        /// from before the refresh. LastRefreshDate is stamped after Refreshing returns, whether or
        /// not the hook reported success.
        /// </summary>
        public void Refresh()
        {
            _numRefreshedItems = Count.ToString() + " items has been refreshed.";
            Refreshing();
            LastRefreshDate = OzDateTime.Now;
        }

        /// <summary>
        /// Hook for subclasses; the base does nothing, so Refresh on a plain book only updates the
        /// message and the date.
        /// </summary>
        protected virtual void Refreshing()
        {
        }

        public event EventHandler<OzAddressBookRefreshArgs> OnRefreshed;

        /// <summary>
        /// Count text captured by Refresh and shown only in the success popup.
        /// </summary>
        string _numRefreshedItems;

        /// <summary>
        /// Builds a centered, bold list. On Success it holds the book name, the encoded message and
        /// the count text, and on Failed only the name and the message. Any other state yields an
        /// empty list.
        /// </summary>
        private OzGPC_List setUp_PopupList(OzAddressBookRefreshArgs.State state, string msg)
        {
            OzGPC_List popup = new OzGPC_List();
            popup.CSS.Box.AlignItems = BoxAlignItems.Center;
            popup.CSS.Text.FontWeight = OzFontWeight.Bold;
            popup.CSSUpdate();

            // The message is serialized as a JSON string and then HTML-encoded before it goes into
            // a label.
            string urlEncodedMessage = OzHttpUtility.HtmlEncode(OzSerialize.SerializeJsonToString(msg, null));
            switch (state)
            {
                case OzAddressBookRefreshArgs.State.Success:
                    popup.Add(new OzGPC_Label(Name));
                    popup.Add(new OzGPC_Label(urlEncodedMessage));
                    popup.Add(new OzGPC_Label(_numRefreshedItems));
                    break;
                case OzAddressBookRefreshArgs.State.Failed:
                    popup.Add(new OzGPC_Label(Name));
                    popup.Add(new OzGPC_Label(urlEncodedMessage));
                    break;
            }
            return popup;
        }

        /// <summary>
        /// Renders the success popup to HTML and raises OnRefreshed with it, logging any exception
        /// passed to the lambda at error level under the book's log source. The popup is disposed
        /// only after GetHTML, because the event carries the rendered string and not the control.
        /// </summary>
        protected virtual void CallOnRefreshSuccess(string message = "")
        {
            var state = OzAddressBookRefreshArgs.State.Success;
            var gpc = setUp_PopupList(state, message);

            OnRefreshed.Raise(this, new OzAddressBookRefreshArgs(state, gpc.GetHTML(null)), exception => {
                OzLogger.Log(LogSource, LogLevel.ERROR, exception.Message);
            });
            gpc.Dispose();
            gpc = null;
        }

        /// <summary>
        /// Follows the same sequence as CallOnRefreshSuccess with the Failed state, so the popup
        /// leaves out the item count.
        /// </summary>
        protected virtual void CallOnRefreshFailed(string message = "")
        {
            var state = OzAddressBookRefreshArgs.State.Failed;
            var gpc = setUp_PopupList(state, message);

            OnRefreshed.Raise(this, new OzAddressBookRefreshArgs(state, gpc.GetHTML(null)), exception => {
                OzLogger.Log(LogSource, LogLevel.ERROR, exception.Message);
            });
            gpc.Dispose();
            gpc = null;
        }

        protected virtual int GetOnlinePageNumber()
        {
            return 0;
        }
        #endregion
        #region Tabs
        /// <summary>
        /// Returns the Contacts tab first, with content from Admin() and the contacts.svg icon,
        /// followed by the configuration tab when createTab_Configure produces one.
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            var ret = new List<OzProvidedTabPage>();
            OzProvidedTabPage content = new OzProvidedTabPage(ListName_Contacts, Admin(), "contacts.svg", OzVisibility.Visible, "OzRedControlButton OzControlButton", true);
            ret.Add(content);
            if (this != null)
            {
                var tab_config = OzGPC_EntityDetails.createTab_Configure(this);
                if (tab_config != null)
                {
                    ret.Add(tab_config);
                }
            }
            return ret;
        }

        #endregion

        #region Init & deserialization

        /// <summary>
        /// Runs Init, sets CreationDate and LastRefreshDate to the same current time and attaches
        /// the book to the default OzAddressBook item manager. The refresh date is stored even for
        /// non-refreshable books, where the getter hides it.
        /// </summary>
        public OzAddressBook()
        {
            Init();
            this.CreationDate = this.LastRefreshDate = OzDateTime.Now;
            OzItemManager<OzAddressBook> manager = OzDefaultItemManagerList.GetDefaultItemManager<OzAddressBook>();
            M.SetItemManager(manager);
        }

        /// <summary>
        /// The data-contract serializer does not run constructors, so Init runs again here to
        /// restore the log source and the limit constraint on a deserialized book.
        /// </summary>
        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            Init();
        }

        /// <summary>
        /// Shared by the constructor and OnDeserialized, so new and deserialized books both get the
        /// feature's log source and an OzConstraint_AddressBookLimit.
        /// </summary>
        private void Init()
        {
            this.LogSource = OzFeatureAddressBook.Instance.LogSource;
            this.AddConstraint(new OzConstraint_AddressBookLimit());
        }

        #endregion
    }

    /// <summary>
    /// Limitation with the short code ADR, the default value "10" and the display name Address
    /// Count (ADR). The constructor copies GetShortCode into ShortCode so the constant and every
    /// instance agree.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzLimitationAddressLimit", Namespace = "Ozeki")]
    [OzA_NiceTypeName("ADR")]
    public class OzLimitationAddressLimit : OzLimitation
    {
        public const string GetShortCode = "ADR";
        public override string DefaultValue
        {
            get
            {
                return "10";
            }
        }

        public override string FullName
        {
            get
            {
                return "Address Count (ADR)";
            }
        }

        public OzLimitationAddressLimit()
        {
            this.ShortCode = GetShortCode;
        }
    }
}
