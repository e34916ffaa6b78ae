/*
 * Holds the settings of a database reporting connection: a nested OzConf_Database for the target,
 * plus one SQL template for each stage a message passes through. The stages are creation,
 * forwarding, submit accepted or rejected, and delivery success or failure. Templates carry
 * $-prefixed placeholders such as $messageid, each wrapped in single quotes. The constructor fills
 * them with statements for a messagereport table, keyed by messageid. Character replacement pairs,
 * a date format, a unicode flag and a daily text log flag sit beside the templates. A static
 * constructor caches the generator subclasses so the DataContract serializer can rebuild
 * DB.ConnectionDetails on load.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// Contains the configuration of a database reporting connection.
    /// </summary>
    [OzA_NiceTypeName("Database reporter config", ShortName = "SQL config"), OzA_Icon("OzSystemConfig_icon.svg", Mini16x16 = "")]
    [DataContract(Name = "OzConf_MessageReporter_Database", Namespace = "Ozeki")]
    [KnownType("GetKnownTypes")]
    public class OzConf_MessageReporter_Database : OzConf
    {
        #region Configuration

        /// <summary>
        /// Contains the configuration of the database connection.
        /// </summary>
        [DataMember, OzA_Form("DB"), OzA_List("DB")]
        public OzConf_Database DB { get; set; }

        /// <summary>
        /// Shared tab and group box names. Every template attribute uses them, so the form groups
        /// the templates under one SQL tab by stage.
        /// </summary>
        const string TabPageSQL = "SQL"; 
        const string GROUPBOX_Create = "Create";
        const string GROUPBOX_SubmitReport = "Submit report";
        const string GROUPBOX_DeliveryReport = "Delivery report";

        /// <summary>
        /// Template run when a message is first recorded. By default it inserts one row with status
        /// 'created'.
        /// </summary>
        [DataMember, OzA_Form("SQLCreatedString", Label = "", Description = "SQL INSERT statement used to record the message when it is placed into the Outbox", TabPage = TabPageSQL, GroupBox = GROUPBOX_Create, LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] { SolvaVexSyntax.SQL }, CSSStyle = "height:70px; width:450px;")]
        public string SQLInsert { get; set; }

        /// <summary>
        /// Run when a message is forwarded. By default it sets status 'sending' and records the
        /// requested connection, the target connection and the route.
        /// </summary>
        [DataMember, OzA_Form("SqlUpdateOnForward", Label = "", Description = "SQL UPDATE used when the message is forwarded to the destination connection", TabPage = TabPageSQL, GroupBox = GROUPBOX_Create, LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] {SolvaVexSyntax.SQL }, CSSStyle = "height:70px; width:450px")]
        public string SQLUpdateOnForward { get; set; }

        /// <summary>
        /// Run when the target connection accepts the message. By default it stores the submit
        /// date, reference, status message and pducount.
        /// </summary>
        [DataMember, OzA_Form("SqlUpdateOnSuccessfulSubmit", Label = "", Description = "SQL UPDATE used if the message is sucessfully sent", TabPage = TabPageSQL, GroupBox = GROUPBOX_SubmitReport, LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] { SolvaVexSyntax.SQL }, CSSStyle = "height:70px; width:450px")]
        public string SQLUpdateOnSubmitAccepted { get; set; }

        /// <summary>
        /// Run when the target connection rejects the message. By default it stores the failure
        /// date and status message.
        /// </summary>
        [DataMember, OzA_Form("SqlUpdateOnSubmitFailure", Label = "", Description = "SQL UPDATE used if the message has not been sent", TabPage = TabPageSQL, GroupBox = GROUPBOX_SubmitReport, LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] { SolvaVexSyntax.SQL }, CSSStyle = "height:70px; width:450px")]
        public string SQLUpdateOnSubmitRejected { get; set; }

        /// <summary>
        /// Run when the recipient side reports success. By default it sets status
        /// 'deliverytorecipientsuccess'.
        /// </summary>
        [DataMember, OzA_Form("SqlUpdateOnDelivery", Label = "", Description = "SQL UPDATE used if the message has been delivered", TabPage = TabPageSQL, GroupBox = GROUPBOX_DeliveryReport, LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] { SolvaVexSyntax.SQL }, CSSStyle = "height:70px; width:450px")]
        public string SQLUpdateOnDeliverySuccess { get; set; }

        /// <summary>
        /// Run when the recipient side reports failure. By default it sets status
        /// 'deliverytorecipientfailed'.
        /// </summary>
        [DataMember, OzA_Form("SqlUpdateOnDeliveryFailure", Label = "", Description = "SQL UPDATE used if the message has not been delivered", TabPage = TabPageSQL, GroupBox = GROUPBOX_DeliveryReport, LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] { SolvaVexSyntax.SQL }, CSSStyle = "height:70px; width:450px")]
        public string SQLUpdateOnDelveryFailure { get; set; }

        /// <summary>
        /// Each pair maps a key string to its replacement. The default maps ' to '', the SQL way of
        /// writing a quote inside a quoted literal such as '$messagetext'.
        /// </summary>
        [DataMember, OzA_Form("ReplaceCharacter1", TabPage = "Advanced", GroupBox = "SQL character replacements", GroupBoxHidden = true, Label = "SQL Replace character", Type = typeof(OzGPC_KeyValue_CustomLabel<string, string>), InitParameters = new object[] { "40px", "40px", "with:"})]
        public KeyValuePair<string, string> ReplaceCharacter1 { get; set; }

        /// <summary>
        /// Second replacement pair. It starts as a pair of empty strings.
        /// </summary>
        [DataMember, OzA_Form("ReplaceCharacter2", TabPage = "Advanced", GroupBox = "SQL character replacements", Label = "SQL Replace character", Type = typeof(OzGPC_KeyValue_CustomLabel<string, string>), InitParameters = new object[] { "40px", "40px", "with:" })]
        public KeyValuePair<string, string> ReplaceCharacter2 { get; set; }

        /// <summary>
        /// Third replacement pair. It also starts as a pair of empty strings.
        /// </summary>
        [DataMember, OzA_Form("ReplaceCharacter3", TabPage = "Advanced", GroupBox = "SQL character replacements", Label = "SQL Replace character", Type = typeof(OzGPC_KeyValue_CustomLabel<string, string>), InitParameters = new object[] { "40px", "40px", "with:" })]
        public KeyValuePair<string, string> ReplaceCharacter3 { get; set; }

        /// <summary>
        /// .NET custom date format pattern. The default "yyyy-MM-dd HH:mm:ss" gives a four digit
        /// year, month, day, then a 24-hour time with seconds.
        /// </summary>
        [DataMember, OzA_Form("Date format string", Order = 350, TabPage = "Advanced", GroupBox = "SQL advanced", GroupBoxHidden = true, LabelPosition = OzA.LabelPosition.Before, CSSLabel = "width: 140px", Description = "Specify the date format used to create the date value for the SQL statements. Formating information: <a href='https://docs.example/index.php?owpn=2227' target='_blank'>https://docs.example/index.php?owpn=2227</a>")]
        public string DateFormatString { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the unicode templates are allowed
        /// </summary>
        [DataMember, OzA_Form("Unicode SQL templates", Order = 370, TabPage = "Advanced", GroupBox = "SQL advanced", LabelPosition = OzA.LabelPosition.Above, Label = "", After="Allow unicode SQL commands", Type = typeof(OzGPC_CheckBox), Popup="Standard sql commands don't require you to use unicode, but if you wish to include special charactes in table names, you may wish to enable this option", Description="Select this option if you wish to use unicode templates")]
        public bool AllowUnicodeTemplates { get; set; }

        /// <summary>
        /// Daily text log switch for SQL commands. It is off by default.
        /// </summary>
        [DataMember, OzA_Form("DailyLog", TabPage = "Advanced", GroupBox = "Log level", Order = 380, Type=typeof(OzGPC_CheckBox), Label="", LabelPosition=OzA.LabelPosition.Above, After="Write SQL commands into txt log file", Popup="The sql logfiles are saved to C:\\Program Files\\Ozeki\\BaseSystem\\v1.0.0\\Data\\Communication\\Reporters", Description="You can save all SQL commands in a txt log file for backup purposes. A new log file is created for every day")]
        public bool UseDailyTxtLog { get; set; }

        /// <summary>
        /// Initializes a new instance of the OzConf_MessageReporter_Database class.
        /// </summary>
        public OzConf_MessageReporter_Database()
            : base()
        {
            // The nested DB config is created here so DB is not null after construction. Reporter
            // subclasses then set its connection type and generator.
            DB = new OzConf_Database();

            AllowUnicodeTemplates = false;
            DateFormatString = "yyyy-MM-dd HH:mm:ss";

            // Every placeholder is quoted, including dates. The status column starts at 'created'.
            SQLInsert = "INSERT INTO messagereport (messageid, toaddress, fromconnection, fromaddress, messagetext, datecreated, status) VALUES ('$messageid', '$toaddress', '$fromconnection', '$fromaddress', '$messagetext', '$datecreated', 'created')";
            // Each default UPDATE locates the row by messageid='$messageid'. Status moves from
            // 'created' to 'sending', then to a deliverytoconnection value, then to a
            // deliverytorecipient value.
            SQLUpdateOnForward = "UPDATE messagereport SET status='sending', requestedconnection='$requestedconnection', toconnection='$toconnection', route='$route' WHERE messageid='$messageid'";
            SQLUpdateOnSubmitAccepted = "UPDATE messagereport SET status='deliverytoconnectionsuccess', datedeliverytoconnectionsuccess='$datedeliverytoconnectionsuccess', deliverytoconnectionreference='$deliverytoconnectionreference', deliverytoconnectionstatusmessage='$deliverytoconnectionstatusmessage', pducount='$pducount' WHERE messageid='$messageid'";
            SQLUpdateOnSubmitRejected = "UPDATE messagereport SET status='deliverytoconnectionfailed', datedeliverytoconnectionfailed='$datedeliverytoconnectionfailed', deliverytoconnectionstatusmessage='$deliverytoconnectionstatusmessage' WHERE messageid='$messageid'";
            SQLUpdateOnDeliverySuccess = "UPDATE messagereport SET status='deliverytorecipientsuccess',datedeliverytorecipientsuccess='$datedeliverytorecipientsuccess', deliverytorecipientstatusmessage='$deliverytorecipientstatusmessage' WHERE messageid='$messageid'";
            SQLUpdateOnDelveryFailure = "UPDATE messagereport SET status='deliverytorecipientfailed',datedeliverytorecipientfailed='$datedeliverytorecipientfailed', deliverytorecipientstatusmessage='$deliverytorecipientstatusmessage' WHERE messageid='$messageid'";
            UseDailyTxtLog = false;
            // Only the first pair does anything by default, doubling single quotes. The other two
            // start empty.
            ReplaceCharacter1 = new KeyValuePair<string, string>("'", "''");
            ReplaceCharacter2 = new KeyValuePair<string, string>("", "");
            ReplaceCharacter3 = new KeyValuePair<string, string>("", "");
        }

        /// <summary>
        /// Fills _knownTypes once before any use of the class, in the same way as OzConf_Database.
        /// </summary>
        static OzConf_MessageReporter_Database()
        {
            loadKnownTypes();
        }

        /// <summary>
        /// The database type. Automatically set by the subclasses for each database type.
        /// </summary>
        public Type DBType;
        #endregion Configuration

        #region Services

        /// <summary>
        /// Returns a Type array containing the Types which are supported by this Connection class.
        /// </summary>
        [OzA_DoNotObfuscate]
        static Type[] GetKnownTypes()
        {
            // Hands the cached array to the serializer, which calls this by the name in the
            // KnownType attribute.
            return _knownTypes;

        }

        /// <summary>
        /// Uses the same search as OzConf_Database: all types derived from
        /// OzDatabaseConnectionStringGenerator.
        /// </summary>
        static void loadKnownTypes()
        {
            _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(
                typeof(OzDatabaseConnectionStringGenerator), false);

        }

        /// <summary>
        /// Shared by every instance and written only by the static constructor.
        /// </summary>
        static Type[] _knownTypes;

        #endregion Services

    }
}
