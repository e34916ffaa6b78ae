/*
 * Holds the settings of a connection that sends and receives messages through SQL. These are a DB
 * connection config, SQL templates for polling, status updates and inserts, find-and-replace pairs
 * for incoming text, and logging and reconnect options, each placed on a form tab by its
 * attributes. The constructor creates DB first and then calls Init, which fills in the defaults
 * and, through the virtual createDefaultScripts, the default SQL for the ozekimessageout and
 * ozekimessagein tables. OzFeatureDatabaseMessaging is a lazily created singleton feature that
 * registers this connection type and its database-specific variants, and depends on the database
 * feature.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// This class holds the connection config for the DatabaseMessaging connection
    /// </summary>
    [DataContract(Name = "OzConf_CDatabaseMessaging", Namespace = "Ozeki")]
    [OzA_NiceTypeName("User SQL", ShortName = "SQL")]
    [OzA_Icon("OzSystemConfig_icon.svg", Mini16x16 = "")]
    [KnownType("GetKnownTypes")]
    public class OzConf_C_DatabaseMessaging : OzConf_C_Polling
    {
        /// <summary>
        /// These names are const because attribute arguments must be compile-time constants; the
        /// form attributes below use them to put fields on the Send and Receive tabs and into group
        /// boxes.
        /// </summary>
        protected const string TabPageSend = "Send";
        protected const string TabPageReceive = "Receive";

        protected const string GROUPBOX_POLLING = "Polling";
        protected const string GROUPBOX_SQL_RECEIVING_SETTINGS = "Receiving";


        #region Properties

        [DataMember]
        [OzA_Form("DB" )]
        [OzA_List("DB")]
        public OzConf_Database DB { get; set; }

        [DataMember]
        [OzA_Form("SQLSelectSendString", Order = 70, Label = "", Description = "SQL SELECT statement used for polling messages", TabPage = TabPageSend, GroupBox = GROUPBOX_POLLING, Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] { SolvaVexSyntax.SQL }, CSSStyle = "height:70px; width:450px;", LabelPosition = OzA.LabelPosition.Above)]
        public string SQLSelectSendString { get; set; }

        [DataMember]
        [OzA_Form("UsePolling", Order = 80, Label="", After="Enable periodic SQL requests", Description="Please check the following chekbox to use this connection for outgoing messages", TabPage = TabPageSend, GroupBox= GROUPBOX_POLLING, Type = typeof(OzGPC_CheckBox), LabelPosition = OzA.LabelPosition.Above)]
        public bool UsePolling { get; set; }

        /// <summary>
        /// Init sets this to 10; as the popup states, messages over the limit are left for the next
        /// polling cycle.
        /// </summary>
        [DataMember]
        [OzA_Form("MaxNumOfMessagesInOnePoll" , Order = 90 , Label= "Limit to", After="messages per query", Popup = "If more messages are stored in the database, they will be sent in the next polling cycle", Description = "Maximum number of messages to send with one poll", TabPage = TabPageSend, GroupBox= GROUPBOX_POLLING )]
        public int MaximumNumberOfMessages_ToSendWithOnePoll { get; set; }

        /// <summary>
        /// The UPDATE templates are virtual so subclasses can override them. By default each is
        /// keyed by $id and moves a row's status from send to sending, then to sent or notsent,
        /// then to delivered or undelivered.
        /// </summary>
        [DataMember]
        [OzA_Form("SqlUpdateOnSuccessfulPoll", Order = 100, Label="", Description="SQL UPDATE used if the polling was successful", TabPage = TabPageSend, GroupBox = "Sending", Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] { SolvaVexSyntax.SQL }, CSSStyle = "height:70px; width:450px", LabelPosition = OzA.LabelPosition.Above)]
        public virtual string SQLUpdateOnPollingWasSuccessful { get; set; }

        [DataMember]
        [OzA_Form("SqlUpdateOnSuccessfulSubmit", Order = 110, Label = "", Description = "SQL UPDATE used if the message is sucessfully sent", TabPage = TabPageSend, GroupBox = "Sending", Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] { SolvaVexSyntax.SQL }, CSSStyle = "height:70px; width:450px", LabelPosition = OzA.LabelPosition.Above)]
        public virtual string SQLUpdateOnSubmitAccepted { get; set; }
        
        [DataMember]
        [OzA_Form("SqlUpdateOnSubmitFailure", Order = 120, Label = "", Description = "SQL UPDATE used if the message has not been sent", TabPage = TabPageSend, GroupBox = "Sending", Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] { SolvaVexSyntax.SQL }, CSSStyle = "height:70px; width:450px", LabelPosition = OzA.LabelPosition.Above)]
        public virtual string SQLUpdateOnSubmitRejected { get; set; }

        [DataMember]
        [OzA_Form("SqlUpdateOnDelivery", Order = 130, Label = "", Description = "SQL UPDATE used if the message has been delivered", TabPage = TabPageSend, GroupBox = "Delivery report", Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] { SolvaVexSyntax.SQL }, CSSStyle = "height:70px; width:450px", LabelPosition = OzA.LabelPosition.Above)]
        public virtual string SQLUpdateOnSuccessfulDelivery { get; set; }

        [DataMember]
        [OzA_Form("SqlUpdateOnDeliveryFailure", Order = 140, Label = "", Description = "SQL UPDATE used if the message has not been delivered", TabPage = TabPageSend, GroupBox = "Delivery report", Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] { SolvaVexSyntax.SQL }, CSSStyle = "height:70px; width:450px", LabelPosition = OzA.LabelPosition.Above)]
        public virtual string SQLUpdateOnDeliveryFailure { get; set; }

        [DataMember]
        [OzA_Form("SQLInsertstatement" , Order = 150, Label = "", Description = "SQL INSERT statement used for inserting incoming messages", Below = "Prior to insert, prepare the message text for special characters", BelowType = OzA.BelowType.UnderInput, TabPage = TabPageReceive, GroupBox = GROUPBOX_SQL_RECEIVING_SETTINGS, Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] { SolvaVexSyntax.SQL }, CSSStyle = "height:160px; width:450px", LabelPosition = OzA.LabelPosition.Above)]
        public virtual string SQLInsertStatement { get; set; }

        /// <summary>
        /// Each pair holds the text to find as Key and its replacement as Value. Init defaults the
        /// three pairs to backslash, double quote and single quote.
        /// </summary>
        [DataMember]
        [OzA_Form("ReplaceCharacter1" , Order = 160, Label="Replace character", TabPage = TabPageReceive, GroupBox= GROUPBOX_SQL_RECEIVING_SETTINGS, Type = typeof(OzGPC_KeyValue_CustomLabel<string, string>), InitParameters = new object[] { "40px", "40px", "with:" })]
        public KeyValuePair<string, string> ReplaceCharacter1 { get; set; }
        [DataMember]
        [OzA_Form("ReplaceCharacter2", Order = 170, Label="Replace character", TabPage = TabPageReceive, GroupBox= GROUPBOX_SQL_RECEIVING_SETTINGS, Type = typeof(OzGPC_KeyValue_CustomLabel<string, string>), InitParameters = new object[] { "40px", "40px", "with:" })]
        public KeyValuePair<string, string> ReplaceCharacter2 { get; set; }
        [DataMember]
        [OzA_Form("ReplaceCharacter3" , Order = 180, Label="Replace character", TabPage = TabPageReceive, GroupBox= GROUPBOX_SQL_RECEIVING_SETTINGS, Type = typeof(OzGPC_KeyValue_CustomLabel<string, string>), InitParameters = new object[] { "40px", "40px", "with:" })]
        public KeyValuePair<string, string> ReplaceCharacter3 { get; set; }

        // Advanced tab
        [DataMember]
        [OzA_Form("DateFormat" , TabPage = "Advanced", Order = 350, GroupBox = "SQL execution", GroupBoxHidden = true, CSSLabel= "width: 140px", Description = "Specify the date format used to create the date value for the SQL statements. Formating information: <a href='https://sms-docs.example/index.php?owpn=2227' target='_blank'>https://sms-docs.example/index.php?owpn=2227</a>")]
        public string DateFormatString { get; set; }

        [DataMember]
        [OzA_Form("UnicodeSQLTemplates", TabPage = "Advanced", Order = 370, GroupBox = "SQL execution", Label = "", Description = "Select this option if you wish to use unicode templates", After = "Allow unicode SQL commands", Popup = "Standard sql commands don't require you to use unicode, but if you wish to include special charactes in table names, you may wish to enable this option", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CheckBox))]
        public bool AllowUnicodeTemplates { get; set; }
        
        [DataMember]
        [OzA_Form("DailyLog", TabPage = "Advanced", Order = 380,  Label = "", GroupBox = "Log level", After="Backup SQL commands", Popup = "You can save all SQL commands in a txt file for backup purposes. A new backup txt file is created for every day. These files are not deleted during log rotation.", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CheckBox))]
        public bool UseDailyTxtLog { get; set; }


        /// <summary>
        /// This is not a DataMember, so the keyword help table is never saved; CreateInfoTable
        /// builds a new one on every read.
        /// </summary>
        [OzA_Form("YouCanUseTheFollowingKeywords", Label="" , Description="Before the SQL commands are executed, the SQL \r\n            templates are prepared by replacing keywords to the corresponding message elements. \r\n            The following table lists the keywords available to use in your SQL commands.", Order = 400, TabPage = "Help", GroupBox = "Info")]
        public OzGPC keywordTable { get { return CreateInfoTable(); } }


        [DataMember]
        [OzA_Form("UsePeriodicReconnect", TabPage = "Advanced", Order = 800, GroupBox = "Connection maintenance", GroupBoxHidden = true, Label = "", After = "Enable periodic reconnects", Description = "Some database servers and database client libs do not free up resources properly. Because of this, long lasting open connections can eat up system resources, such as memory over time. You can overcome this by closing and reopening the connection periodicly.", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CheckBox))]
        public bool UsePeriodicReconnects { get; set; }

        [DataMember]
        [OzA_NiceTypeName("Reconnect interval")]
        [OzA_Form("Reconnectinterval", TabPage = "Advanced", Order = 890, Label = "Reconnect interval", GroupBox = "Connection maintenance", Popup = "An ideal reconnect intervall is between 4 and 168 seconds.", After = "hours")]
        public int ReconnectInterval
        {
            // Out-of-range stored values are repaired on read and written back to the field. Zero,
            // a negative value or anything above 1000 becomes 4. For example, setting 2000 and
            // then reading gives 4, while setting 24 gives 24.
            get
            {
                // Set initial default value
                if (_reconnectInterval < 1)
                {
                    _reconnectInterval = 4;
                }

                // Failsafe in case it's too high
                if (_reconnectInterval > 1000)
                {
                    _reconnectInterval = 4;
                }

                return _reconnectInterval;
            }
            // No range check is made here; the getter applies the 1 to 1000 bounds on the next
            // read.
            set { _reconnectInterval = value; }
        }

        /// <summary>
        /// Starts at 0 until a value is set, and the getter turns 0 into the default of 4.
        /// </summary>
        private int _reconnectInterval;

        #endregion //Properties

        #region Constructors

        public Type DBType;

        public OzConf_C_DatabaseMessaging() : base()
        {
            // DB must exist before Init runs, since Init sets DB.UseQueryCommandLog.
            DB = new OzConf_Database();
            Init();
        }
        #endregion //Constructors

        #region Methods

        /// <summary>
        /// Builds the two-column Help table of SQL template keywords. Each keyword label is
        /// followed by its description label, and an AddRow call separates consecutive pairs.
        /// </summary>
        private OzGPC CreateInfoTable()
        {
            var tbl = new OzGPC_Table();

            tbl.AddItem_Label("$id:", "auto", "auto");
            tbl.AddItem_Label("The Id of the message in the database", "auto", "auto");

            tbl.AddRow();

            tbl.AddItem_Label("$senttime:", "auto", "auto");
            tbl.AddItem_Label("The time of sending", "auto", "auto");

            tbl.AddRow();

            tbl.AddItem_Label("$operatornames:", "auto", "auto");
            tbl.AddItem_Label("List of connections to use", "auto", "auto");

            tbl.AddRow();

            tbl.AddItem_Label("$receivedtime:", "auto", "auto");
            tbl.AddItem_Label("The time of message delivery", "auto", "auto");

            tbl.AddRow();

            tbl.AddItem_Label("$messagedata:", "auto", "auto");
            tbl.AddItem_Label("The message text", "auto", "auto");

            tbl.AddRow();

            tbl.AddItem_Label("$callbackid:", "auto", "auto");
            tbl.AddItem_Label("Submit reference ID of the messages", "auto", "auto");

            tbl.AddRow();

            tbl.AddItem_Label("$messagetype:", "auto", "auto");
            tbl.AddItem_Label("The messages type", "auto", "auto");

            tbl.AddRow();

            tbl.AddItem_Label("$reason:", "auto", "auto");
            tbl.AddItem_Label("Reason of failure", "auto", "auto");

            return tbl;
        }

        /// <summary>
        /// Sets the defaults for a new config. Unicode templates, daily text logs and query command
        /// logging start off. Dates use a 24-hour year-month-day pattern. Polling and connecting on
        /// startup start on, with at most 10 messages per poll.
        /// </summary>
        void Init()
        {
            AllowUnicodeTemplates = false;
            DateFormatString = "yyyy-MM-dd HH:mm:ss";
            MaximumNumberOfMessages_ToSendWithOnePoll = 10;
            // createDefaultScripts is virtual and runs from the constructor. An override therefore
            // runs before the deriving class's own constructor body, and must not rely on fields
            // that body sets.
            createDefaultScripts();
            UseDailyTxtLog = false;

            ConnectOnStartup = true;
            UsePolling = true;
            DB.UseQueryCommandLog = false;

            // The replacements are two backslashes for one backslash, and a backslash followed by
            // the quote for each quote character.
            ReplaceCharacter1 = new KeyValuePair<string, string>("\\", "\\\\");
            ReplaceCharacter2 = new KeyValuePair<string, string>("\"", "\\\"");
            ReplaceCharacter3 = new KeyValuePair<string, string>("'", "\\'");
        }

        /// <summary>
        /// The default templates use keywords such as $id and $senttime, which are replaced with
        /// message values before the SQL runs, as the Help table describes. The SELECT picks rows
        /// whose status is 'send', and the INSERT stores incoming messages in ozekimessagein.
        /// </summary>
        protected virtual void createDefaultScripts()
        {
            SQLSelectSendString = "SELECT id, sender, receiver, msg, msgtype, operator FROM ozekimessageout WHERE status='send'";
            SQLUpdateOnPollingWasSuccessful = "UPDATE ozekimessageout SET status='sending' WHERE id='$id'";
            SQLUpdateOnSubmitAccepted = "UPDATE ozekimessageout SET status='sent', senttime='$senttime' WHERE id='$id'";
            SQLUpdateOnSubmitRejected = "UPDATE ozekimessageout SET status='notsent' WHERE id='$id'";
            SQLUpdateOnSuccessfulDelivery = "UPDATE ozekimessageout SET status='delivered' WHERE id='$id'";
            SQLUpdateOnDeliveryFailure = "UPDATE ozekimessageout SET status='undelivered' WHERE id='$id'";
            SQLInsertStatement = "INSERT INTO ozekimessagein (sender, receiver, msg, senttime, receivedtime, msgtype, operator) VALUES ('$originator', '$recipient', '$messagedata', '$senttime', '$receivedtime', '$messagetype', '$operatornames')";
        }

        #endregion //Methods

        #region KnownTypes

        /// <summary>
        /// Shared by all instances and filled once by the static constructor, before the type is
        /// first used.
        /// </summary>
        static Type[] _knownTypes;

        static OzConf_C_DatabaseMessaging()
        {
            loadKnownTypes();
        }

        static void loadKnownTypes()
        {
            // Listing every OzDatabaseConnectionStringGenerator subclass found in loaded
            // assemblies lets the serializer accept any of them inside DB.
            _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzDatabaseConnectionStringGenerator), false);
        }

        /// <summary>
        /// Found by name through the KnownType attribute, so it must keep this name.
        /// </summary>
        [OzA_DoNotObfuscate]
        private static Type[] GetKnownTypes()
        {
            return _knownTypes;
        }
        #endregion
    } // OzConf_C_DatabaseMessaging

    [OzA_FormHeader( DescriptionLabel= "Use database tables and SQL to send and receive messages.")]
    [OzA_NiceTypeName("Database messaging")]
    public class OzFeatureDatabaseMessaging : OzFeature
    {
        /// <summary>
        /// Created on the first read of Instance and shared afterwards; _sync guards the creation.
        /// </summary>
        private static OzFeatureDatabaseMessaging _instance;
        private static readonly Object _sync = new Object();

        /// <summary>
        /// Registers the messaging connection as an SMS application type with its own type
        /// selector. It then registers the ODBC, MySQL, Oracle and PostgreSQL variants as the
        /// choices under that type.
        /// </summary>
        protected override void DoRegisterTypes()
        {
            OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_DatabaseMessaging));
            OzEntityDescription<OzC_DatabaseMessaging>.Get.TypeSelector = typeof(OzTypeSelector_DatabaseMessaging);

            OzTypeSelector_Reg<OzC_DatabaseMessaging>.RegisterType(typeof(OzC_DBMessaging_ODBC));
            OzTypeSelector_Reg<OzC_DatabaseMessaging>.RegisterType(typeof(OzC_DBMessaging_MySQL));
            OzTypeSelector_Reg<OzC_DatabaseMessaging>.RegisterType(typeof(OzC_DBMessaging_Oracle));
            OzTypeSelector_Reg<OzC_DatabaseMessaging>.RegisterType(typeof(OzC_DBMessaging_PostgreSQL));

            return;
        }

        public static OzFeatureDatabaseMessaging Instance
        {
            get
            {
                // Double-checked creation: the unlocked check keeps later reads from taking the
                // lock. The second check inside the lock stops two threads that both saw null from
                // creating two instances.
                if (_instance != null)
                {
                    return _instance;
                }

                lock (_sync)
                {
                    if (_instance != null)
                    {
                        return _instance;
                    }

                    _instance = new OzFeatureDatabaseMessaging();

                    return _instance;
                }
            }
        }
        /// <summary>
        /// Protected, so outside code gets the shared object through Instance instead of creating
        /// new ones.
        /// </summary>
        protected OzFeatureDatabaseMessaging() : base() { }

        /// <summary>
        /// Reports the database feature as the only dependency.
        /// </summary>
        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { OzFeatureDatabase.Instance };
        }
    }
} // Ozeki
