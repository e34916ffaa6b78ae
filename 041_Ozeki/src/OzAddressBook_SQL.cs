/*
 * Defines an address book whose contacts come from running a stored SQL query on a selected
 * database connection. Only the connection's ID and the query text are serialized. Init turns that
 * ID back into a live connection object after construction and again after deserialization. A
 * refresh, or a configuration or storage-reload update, runs Import, which executes the query and,
 * if it succeeds, replaces all contacts with one contact per result row. The other members supply
 * form, list and detail metadata, plus a help panel built from labels and tutorial images.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Address book from database.
    /// </summary>
    [DataContract(Name = "OzAddressBook_SQL", Namespace = "Ozeki")]
    [OzA_NiceTypeName("SQL address book", ShortName = "SQL")]
    [OzA_Icon("OzAddressBook_SQL.svg", Mini16x16 = "OzDatabaseConnection_Mini.svg")]
    [OzA_Description("Import your address book by connecting to an SQL database server.")]
    [OzA_FormHeader(DescriptionLabel = "Here you can connect to an SQL database. Bulk Messenger will autorefresh the contactlist from the database. In the following form you can give the connection details and query.")]
    public class OzAddressBook_SQL : OzAddressBook, IOzUpdateNotification
    {

        /// <summary>
        /// Backing field for DatabaseConnection. It is not a data member, so Init rebuilds it from
        /// DatabaseConnection_ID instead of it being persisted.
        /// </summary>
        OzC_Database _databaseConnection;

        #region Columns

        /// <summary>
        /// Forwards to the base Name unchanged; the override exists to attach the column, list,
        /// form and not-empty validation attributes.
        /// </summary>
        [OzA_SQLColumn("Name", NotNull = true)]
        [OzA_NiceTypeName("Name")]
        [OzA_Order(Direction = OzOrderDirection.Descending)]
        [OzA_List("Address book name")]
        [OzA_ComboOption()]
        [OzA_Form("Name",
            Type = typeof(OzGPC_TextBox), Label = "Address book name", Order = 200,
            GroupBox = "Identification", TabPage = "General", Description = "Please provide a unique name for this address book")]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [DataMember]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        /// <summary>
        /// GetHelpGPC builds a new help panel on every read of this property.
        /// </summary>
        [OzA_Form("Help", Type = typeof(OzGPC_Container), Label = "", Order = 1001, CSSStyle = "width: 100%; max-width:407px;", TabPage = "Help")]
        public OzGPC Help { get { return GetHelpGPC(); } }

        /// <summary>
        /// Shows the connection's ToString text in the details table, or an empty string when no
        /// connection is selected.
        /// </summary>
        [OzA_Details_ControlTable("Connection", Name = "Database", Section = "Source")]
        public string Connection { get { return DatabaseConnection == null ? string.Empty : DatabaseConnection.ToString(); } }

        /// <summary>
        /// The ID of the selected database connection.
        /// </summary>
        [DataMember]
        public string DatabaseConnection_ID { get; private set; }
        /// <summary>
        /// Database connection to import contacts from
        /// </summary>
        [OzA_Form("Database",
            Type = typeof(OzGPC_ComboBoxDatabase), Label = "Create database", TabPage = "General", Order = 210, GroupBox = "Database connection")]

        public OzC_Database DatabaseConnection
        {
            get { return (_databaseConnection); }
            set
            {
                _databaseConnection = value;
                // The ID is updated only for a non-null connection, so clearing the selection
                // keeps the last stored ID, which Init resolves again after a reload.
                if(_databaseConnection != null)
                    DatabaseConnection_ID = _databaseConnection.ID;
                // Raises the change under the form field name "Database", not the property name.
                CallOnPropertyChanged("Database");
            }
        }
        [OzA_Form("HelpLink",
               Type = typeof(OzGPC_Hyperlink), Label = "Template file", TabPage = "General", Order = 211, GroupBox = "Database connection")]
        public string HelpLink { get { return " <a href=SQL/template.sql>template.sql</a>"; } }

        /// <summary>
        /// Query to execute to extract contact list
        /// </summary>
        [DataMember]
        [OzA_Form("Query",
        Type = typeof(OzGPC_CodeEditor), CSSStyle = "width: 100%; height: 200px;", InitParameters = new object[] { SolvaVexSyntax.SQL }, Label = "Query", LabelPosition = OzA.LabelPosition.Above, TabPage = "General", Order = 220, GroupBox = "Database connection", CSSLabel = "margin-top: 5px;")]
        public string SQLQuery { get; set; }
        #endregion

        /// <summary>
        /// Retrieves the contact list using the SQL query and if it was successful, clears this address book and adds the new contacts
        /// </summary>
        private void Import()
        {
            string errorMsg;

            // Without a connected database, the refresh is reported as failed and the method
            // returns before Clear, so the existing contacts remain.
            if(DatabaseConnection == null || DatabaseConnection.ConnectionState != OzConnectionState.Connected)
            {
                errorMsg = "The database is not connected. Please connect before run any query!";
                OzLogger.Log(LogSource, LogLevel.Error, errorMsg);
                CallOnRefreshFailed(errorMsg);
                return;
            }

            // Runs the query and waits for its result before any contact is touched.
            OzSQLCommand cmd = DatabaseConnection.ExecuteAndWait(SQLQuery);
            if(cmd.IsSuccess == true)
            {
                // Clearing only after a successful query means a failed query never empties the
                // book. A query returning zero rows leaves the book empty but still reports
                // success.
                this.Clear();
                foreach(string[] ca in cmd.Results)
                {
                    OzContactDialer contact = new OzContactDialer();
                    // Each row's values are paired with the result's column names; with the
                    // default query, a row supplies Name, Phone and Email.
                    OzManagedItemImportExport.Import(contact, cmd.ColumnNames, ca);
                    Add(contact);
                }
                // Raised once after all rows are added, not once per contact.
                CallOnPropertyChanged("Contacts");

                CallOnRefreshSuccess("Refresh Succeed.");
            }
            else
            {
                // The message carries both the query text and the failed command's exception
                // message.
                errorMsg = string.Format("Could not execute query: {0}. Reason: {1}", SQLQuery, cmd.ExceptionObject.Message);
                OzLogger.Log(LogSource, LogLevel.Error, errorMsg);
                CallOnRefreshFailed(errorMsg);
            }

        }

        #region --Impl-- OzAddressBook

        /// <summary>
        /// Refresh hook of the base address book; every refresh re-runs the full import.
        /// </summary>
        protected override void Refreshing()
        {
            Import();
        }
        #endregion --Impl-- OzAddressBook

        #region Lifetime

        public OzAddressBook_SQL()
        {
            // Default query whose Name, Phone and Email columns feed the row import in Import.
            SQLQuery = "SELECT Name, Phone, Email FROM Contact";
            Init();
        }

        protected override void OnDeserialized()
        {
            // Base deserialization runs first, then Init turns the restored DatabaseConnection_ID
            // into the live connection.
            base.OnDeserialized();
            Init();
        }

        void Init()
        {
            // The as cast yields null when the looked-up connection is not an OzC_Database, which
            // leaves the book without a connection.
            DatabaseConnection = OzConnectionManager.Instance[DatabaseConnection_ID] as OzC_Database;
        }

        #region IOzUpdateNotification
        protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
            // Configuration changes and storage reloads trigger an immediate import; the base
            // handler still runs for every type, and its result is returned.
            if (type == OzUpdateEventType.Configuration || type == OzUpdateEventType.PersistentStorageReloaded)
                Import();
            return base.HandleOnUpdated(type);
        }


        #endregion IOzUpdateNotification

        #endregion Lifetime

        protected override int GetOnlinePageNumber()
        {
            return 1511;
        }

        /// <summary>
        /// Refreshable.
        /// </summary>
        public override bool IsRefreshable { get { return true; } }

        #region Help
        /// <summary>
        /// Builds the help panel: a bold title, an online help label, then three steps. Each step
        /// is a bold 16px heading followed by a bordered image capped at full width.
        /// </summary>
        public override OzGPC GetHelpGPC()
        {
            OzGPC_List help = new OzGPC_List();

            OzGPC_Label howTo = new OzGPC_Label("Importing an address book from an SQL database");
            howTo.CSS.Text.FontWeight = OzFontWeight.Bold;
            howTo.CSSUpdate();

            OzGPC_Label onlineHelp = new OzGPC_Label("For detailed information on how to use this addressbook type, please visit the following link: <a href='http://www.help.example/index.php?owpn=1511' target=_blank >Online help</a>");

            OzGPC_Label step1 = new OzGPC_Label("STEP 1: Create new database connection");
            step1.CSS.Text.FontSize = "16px";
            step1.CSS.Text.FontWeight = OzFontWeight.Bold;
            step1.CSSUpdate();
            OzGPC_Image step1_img = new OzGPC_Image(OzAddressbook_Database_Tutorial_Pictures.SQL_CreateDatabaseConnection);
            step1_img.CSS.Box.MaxWidth = "100%";
            step1_img.CSS.Border.Border = "1px solid #cecece";
            step1_img.CSSUpdate();

            OzGPC_Label step2 = new OzGPC_Label("STEP 2: Select database, fill connection parameters");
            step2.CSS.Text.FontSize = "16px";
            step2.CSS.Text.FontWeight = OzFontWeight.Bold;
            step2.CSSUpdate();
            OzGPC_Image step2_img = new OzGPC_Image(OzAddressbook_Database_Tutorial_Pictures.SQL_ConnectionSettings);
            step2_img.CSS.Box.MaxWidth = "100%";
            step2_img.CSS.Border.Border = "1px solid #cecece";
            step2_img.CSSUpdate();

            OzGPC_Label step3 = new OzGPC_Label("STEP 3: Download contacts from database");
            step3.CSS.Text.FontSize = "16px";
            step3.CSS.Text.FontWeight = OzFontWeight.Bold;
            step3.CSSUpdate();
            OzGPC_Image step3_img = new OzGPC_Image(OzAddressbook_Database_Tutorial_Pictures.SQL_Download_AddrBook_from_Database);
            step3_img.CSS.Box.MaxWidth = "100%";
            step3_img.CSS.Border.Border = "1px solid #cecece";
            step3_img.CSSUpdate();

            // The order of these Add calls is the order in which the help content appears.
            help.Add(howTo);
            help.Add(onlineHelp);
            help.Add(step1);
            help.Add(step1_img);
            help.Add(step2);
            help.Add(step2_img);
            help.Add(step3);
            help.Add(step3_img);

            return help;
        }
        #endregion
    }
}
