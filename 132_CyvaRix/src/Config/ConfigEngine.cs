/*
 * Holds the engine-wide settings as one flat set of public fields, with no methods or logic of its
 * own. Every field carries DataMember, so it is serialized under its C# field name. Each field
 * also carries ConfigName, which records a separate key string that can differ from that name:
 * Language, for example, is keyed "cbLanguage". No field has an initializer, so a new instance
 * holds null strings, false flags, zero numbers and the default MailContent value until something
 * fills it.
 */
using System.Runtime.Serialization;

namespace CyvaRix.Config
{
    using Types;

    /// <summary>
    /// DataMember sets no Name, so renaming a field changes its serialized member name while the
    /// ConfigName key stays as written; the two names drift apart unless both are updated.
    /// </summary>
    [DataContract(Namespace = "http://www.ozekisms.com")]
    public class ConfigEngine
    {
        /// <summary>
        /// The system database settings are a connection string and a provider type, both stored as
        /// raw strings and not parsed here; UseSystemDb is a separate flag that this class does not
        /// tie to them.
        /// </summary>
        [DataMember]
        [ConfigName("SystemDbConnectionString")]
        public string    SystemDbConnectionString;

        /// <summary>
        /// The key is "cbLanguage", not "Language"; code that looks the value up by key must use
        /// that exact spelling.
        /// </summary>
        [DataMember]
        [ConfigName("cbLanguage")]
        public string    Language;

        [DataMember]
        [ConfigName("SystemDbProviderType")]
        public string    SystemDbProviderType;

        [DataMember]
        [ConfigName("UseSystemDb")]
        public bool      UseSystemDb;

        /// <summary>
        /// The SQL text fields from here through UpdateMessageSql use keys that start with "SE" and
        /// field names that end in "Sql"; the statements are stored verbatim as strings and this
        /// class does not check them.
        /// </summary>
        [DataMember]
        [ConfigName("SECreateTable")]
        public string    CreateTableSql;

        [DataMember]
        [ConfigName("SELoadIndex")]
        public string    LoadIndexSql;

        [DataMember]
        [ConfigName("SELoadMessages")]
        public string    LoadMessagesSql;

        [DataMember]
        [ConfigName("SESaveMessages")]
        public string    SaveMessagesSql;

        [DataMember]
        [ConfigName("SEDelOld")]
        public string    DelOldMessagesSql;

        [DataMember]
        [ConfigName("SELoadOld")]
        public string    LoadOldMessagesSql;

        [DataMember]
        [ConfigName("SEDelMessages")]
        public string    DelMessagesSql;

        [DataMember]
        [ConfigName("SEMoveMessages")]
        public string    MoveMessagesSql;

        [DataMember]
        [ConfigName("SEUpdateMessage")]
        public string    UpdateMessageSql;

        /// <summary>
        /// A second connection string and provider pair, separate from the SystemDb pair above and
        /// holding its own values.
        /// </summary>
        [DataMember]
        [ConfigName("DbConnectionString")]
        public string    DbConnectionString;

        [DataMember]
        [ConfigName("DbProviderType")]
        public string    DbProviderType;

        /// <summary>
        /// One SQL log statement per message state, keyed "SQLLog…", while the field names use the
        /// casing "SqlLog".
        /// </summary>
        [DataMember]
        [ConfigName("SQLLogReceived")]
        public string    SqlLogReceived;

        [DataMember]
        [ConfigName("SQLLogOutbox")]
        public string    SqlLogOutbox;

        [DataMember]
        [ConfigName("SQLLogSent")]
        public string    SqlLogSent;

        [DataMember]
        [ConfigName("SQLLogDelivered")]
        public string    SqlLogDelivered;

        [DataMember]
        [ConfigName("SQLLogFailed")]
        public string    SqlLogFailed;

        /// <summary>
        /// Stored as a plain string; this class does not check that it is a valid format.
        /// </summary>
        [DataMember]
        [ConfigName("SQLDateTimeFormat")]
        public string    SqlDateTimeFormat;

        /// <summary>
        /// There are exactly three From/To replacement pairs, numbered 1 to 3 in both field names
        /// and keys; a fourth pair would need two new fields.
        /// </summary>
        [DataMember]
        [ConfigName("SQLValueReplaceFrom1")]
        public string    SqlValueReplaceFrom1;

        [DataMember]
        [ConfigName("SQLValueReplaceTo1")]
        public string    SqlValueReplaceTo1;

        [DataMember]
        [ConfigName("SQLValueReplaceFrom2")]
        public string    SqlValueReplaceFrom2;

        [DataMember]
        [ConfigName("SQLValueReplaceTo2")]
        public string    SqlValueReplaceTo2;

        [DataMember]
        [ConfigName("SQLValueReplaceFrom3")]
        public string    SqlValueReplaceFrom3;

        [DataMember]
        [ConfigName("SQLValueReplaceTo3")]
        public string    SqlValueReplaceTo3;

        /// <summary>
        /// The key "CanSQLLog" maps to the field CanSqlLog; with no initializer the flag is false
        /// on a new instance.
        /// </summary>
        [DataMember]
        [ConfigName("CanSQLLog")]
        public bool      CanSqlLog;

        [DataMember]
        [ConfigName("UsePersistentQueues")]
        public bool      UsePersistentQueues;

        [DataMember]
        [ConfigName("UseWindowsEventLog")]
        public bool      UseWindowsEventLog;

        [DataMember]
        [ConfigName("UseHTTPSGUI")]
        public bool      UseHttpsGUI;

        [DataMember]
        [ConfigName("AddressBookFile")]
        public string    AddressBookFile;

        [DataMember]
        [ConfigName("MessageTemplateFile")]
        public string MessageTemplateFile;

        [DataMember]
        [ConfigName("DisplayStackTraceOnErrors")]
        public bool      DisplayStackTraceOnErrors;

        [DataMember]
        [ConfigName("CopyStatusReports")]
        public bool      CopyStatusReports;

        [DataMember]
        [ConfigName("MatchStatusReports")]
        public bool      MatchStatusReports;

        [DataMember]
        [ConfigName("LogRoutingDecisions")]
        public bool      LogRoutingDecisions;

        [DataMember]
        [ConfigName("DelForwardedMessages")]
        public bool      DelForwardedMessages;

        [DataMember]
        [ConfigName("LogReceivedForEachUser")]
        public bool      LogReceivedForEachUser;

        [DataMember]
        [ConfigName("APISecure")]
        public bool      APISecure;

        [DataMember]
        [ConfigName("LogHTTPAPICommunication")]
        public bool      LogHttpApiCommunication;

        /// <summary>
        /// Integer settings such as this queue size and the retry count below start at 0 when not
        /// set; no range is enforced here.
        /// </summary>
        [DataMember]
        [ConfigName("UserQueueSize")]
        public int       UserQueueSize;

        [DataMember]
        [ConfigName("ResendTryCount")]
        public int       ResendTryCount;

        /// <summary>
        /// Listen, ListenGUI, HttpsGUI, SmtpPort, Pop3Port and ApiPort are plain ints, so this
        /// class accepts any value, including ones outside the port range.
        /// </summary>
        [DataMember]
        [ConfigName("Listen")]
        public int       Listen;

        /// <summary>
        /// Keys from here through useSMTPResponseRouting start with a lower-case "use", unlike the
        /// field names, which start with "Use".
        /// </summary>
        [DataMember]
        [ConfigName("useSMTPAuth")]
        public bool      UseSmtpAuth;

        [DataMember]
        [ConfigName("usePOP3")]
        public bool      UsePop3;

        [DataMember]
        [ConfigName("useSMTP")]
        public bool      UseSmtp;

        [DataMember]
        [ConfigName("useSMPP")]
        public bool      UseSmpp;

        [DataMember]
        [ConfigName("useSMTPLog")]
        public bool      UseSmtpLog;

        [DataMember]
        [ConfigName("useSMTPDeliveredToHandsetReporting")]
        public bool      UseSmtpDeliveredToHandsetReporting;

        [DataMember]
        [ConfigName("useSMTPDeliveredToNetworkReporting")]
        public bool      UseSmtpDeliveredToNetworkReporting;

        [DataMember]
        [ConfigName("useSMTPResponseRouting")]
        public bool      UseSmtpResponseRouting;

        /// <summary>
        /// The delivery-report server settings form one group: host, port, username, password, a
        /// credential flag, an SSL flag and a client certificate string. All are independent fields
        /// with no cross-checks.
        /// </summary>
        [DataMember]
        [ConfigName("SMTPDeliveryReportServer")]
        public string    SmtpDeliveryReportServer;

        [DataMember]
        [ConfigName("SMTPDeliveryReportServerPort")]
        public int       SmtpDeliveryReportServerPort;

        [DataMember]
        [ConfigName("SMTPDeliveryReportServerUsername")]
        public string    SmtpDeliveryReportServerUsername;

        [DataMember]
        [ConfigName("SMTPDeliveryReportServerPassword")]
        public string    SmtpDeliveryReportServerPassword;

        [DataMember]
        [ConfigName("SMTPDeliveryReportServerUseCredential")]
        public bool      SmtpDeliveryReportServerUseCredential;

        [DataMember]
        [ConfigName("SMTPDeliveryReportServerUseSSL")]
        public bool      SmtpDeliveryReportServerUseSsl;

        [DataMember]
        [ConfigName("SMTPDeliveryReportServerClientCertificate")]
        public string    SmtpDeliveryReportServerClientCertificate;

        [DataMember]
        [ConfigName("SMTPDNSHostName")]
        public string    SmtpDnsHostName;

        /// <summary>
        /// The key is the all-upper-case "SMTPEMAILSUBJECT", and the next field is keyed
        /// "SMTPEMAILBODY".
        /// </summary>
        [DataMember]
        [ConfigName("SMTPEMAILSUBJECT")]
        public string    SmtpEmailSubject;

        [DataMember]
        [ConfigName("SMTPEMAILBODY")]
        public string    SmtpEmailBody;

        [DataMember]
        [ConfigName("usePOP3Log")]
        public bool      UsePop3Log;

        [DataMember]
        [ConfigName("useSQLFile")]
        public bool      UseSqlFile;

        /// <summary>
        /// The serialized member name is the field spelling UseSMmtpMessageTextLimit, while the key
        /// is "useSMTPMessageTextLimit"; both spellings must stay exactly as they are to remain
        /// compatible.
        /// </summary>
        [DataMember]
        [ConfigName("useSMTPMessageTextLimit")]
        public bool      UseSMmtpMessageTextLimit;

        [DataMember]
        [ConfigName("createDefaultRouteForNewUsers")]
        public bool      CreateDefaultRouteForNewUsers;

        [DataMember]
        [ConfigName("SMTPMessageTextLimit")]
        public int       SmtpMessageTextLimit;

        [DataMember]
        [ConfigName("SMTPPort")]
        public int       SmtpPort;

        /// <summary>
        /// This is the only field that is not a string, bool or int; a new instance holds that
        /// type's default value.
        /// </summary>
        [DataMember]
        [ConfigName("SMTPContent")]
        public MailContent       SmtpContent;

        [DataMember]
        [ConfigName("POP3Port")]
        public int       Pop3Port;

        [DataMember]
        [ConfigName("POP3Domain")]
        public string    Pop3Domain;

        [DataMember]
        [ConfigName("ListenGUI")]
        public int       ListenGUI;

        [DataMember]
        [ConfigName("HTTPSGUI")]
        public int       HttpsGUI;

        [DataMember]
        [ConfigName("APIHost")]
        public string    ApiHost;

        [DataMember]
        [ConfigName("APIPort")]
        public int       ApiPort;

        /// <summary>
        /// The keys "CBLogReportingQueries" and "CBMessageLoopProtection" carry a "CB" prefix that
        /// the field names drop.
        /// </summary>
        [DataMember]
        [ConfigName("CBLogReportingQueries")]
        public bool      LogReportingQueries;

        [DataMember]
        [ConfigName("CBMessageLoopProtection")]
        public bool MessageLoopProtection;

        /// <summary>
        /// A day count stored as an int with no lower bound; a new instance holds 0.
        /// </summary>
        [DataMember]
        [ConfigName("MaxLifeSpanOfMessagesInDays")]
        public int MaxLifeSpanOfMessagesInDays;
    }
}
