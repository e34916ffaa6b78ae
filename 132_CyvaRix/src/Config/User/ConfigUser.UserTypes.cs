/*
 * Declares the settings classes for each kind of user, each deriving from ConfigUser and marked as
 * a data contract in the same namespace as the driver settings. The classes hold only public
 * fields and have no methods. Reading and writing them is therefore left to data-contract
 * serialization and to whatever reads the ConfigName keys. Every member is optional, so a missing
 * element leaves its field at the type default. Several classes declare no members, so each of
 * those user kinds gets its own contract type that carries only the inherited ConfigUser members.
 */
using System.Runtime.Serialization;

namespace CyvaRix.Config.User
{
    /// <summary>
    /// Holds HTTP request settings: target URL, method, body templates, proxy, authorization and
    /// user agent. Members with an explicit Name serialize under that name, and the rest serialize
    /// under the field name.
    /// </summary>
    [DataContractAttribute(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserColourSms : ConfigUser
    {
        [DataMemberAttribute(Name = "TargetURL", IsRequired = false)]
        [ConfigName("TargetURL")]
        public string TargetURL;

        /// <summary>
        /// An absent element leaves this at the enum's zero value, whichever member that is.
        /// </summary>
        [DataMemberAttribute(Name = "RequestMethod", IsRequired = false)]
        [ConfigName("RequestMethod")]
        public CyvaRix.Config.Types.WebRequestMethod RequestMethod;

        [DataMemberAttribute(Name = "PostDataContentType", IsRequired = false)]
        [ConfigName("PostDataContentType")]
        public string PostDataContentType;

        /// <summary>
        /// Text and binary messages have separate template paths, each stored as a plain string.
        /// This class does not check that the files exist.
        /// </summary>
        [DataMemberAttribute(Name = "PostDataTemplateFileTextMessages", IsRequired = false)]
        [ConfigName("PostDataTemplateFileTextMessages")]
        public string PostDataTemplateFileTextMessages;

        [DataMemberAttribute(Name = "PostDataTemplateFileBinaryMessages", IsRequired = false)]
        [ConfigName("PostDataTemplateFileBinaryMessages")]
        public string PostDataTemplateFileBinaryMessages;

        /// <summary>
        /// Proxy host and port are independent fields, and a missing ProxyPort reads as 0.
        /// </summary>
        [DataMemberAttribute(Name = "Proxy", IsRequired = false)]
        [ConfigName("Proxy")]
        public string Proxy;

        [DataMemberAttribute(Name = "ProxyPort", IsRequired = false)]
        [ConfigName("ProxyPort")]
        public int ProxyPort;

        [DataMemberAttribute(Name = "ProxyUser", IsRequired = false)]
        [ConfigName("ProxyUser")]
        public string ProxyUser;

        [DataMemberAttribute(Name = "ProxyPassword", IsRequired = false)]
        [ConfigName("ProxyPassword")]
        public string ProxyPassword;

        /// <summary>
        /// No Name is given here, so the elements are HttpAuthorizationMethod,
        /// HttpAuthorizationUser and HttpAuthorizationPassword. They differ from the ConfigName
        /// keys only in case, and because contract names are case-sensitive, the two spellings are
        /// not interchangeable.
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("HTTPAuthorizationMethod")]
        public CyvaRix.Config.Types.WebAuthMethod HttpAuthorizationMethod;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("HTTPAuthorizationUser")]
        public string HttpAuthorizationUser;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("HTTPAuthorizationPassword")]
        public string HttpAuthorizationPassword;

        [DataMemberAttribute(Name = "UserAgent", IsRequired = false)]
        [ConfigName("UserAgent")]
        public string UserAgent;
    }

    /// <summary>
    /// Holds SMTP and POP3 server settings together with the two switches UseEmailToSms and
    /// UseSmsToEmail. The class itself does not tie either switch to either server.
    /// </summary>
    [DataContractAttribute(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserEmail : ConfigUser
    {
        /// <summary>
        /// The ConfigName keys begin with a lower-case letter, while the contract elements use the
        /// field names, such as UseEmailToSms.
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("useEmailToSMS")]
        public bool UseEmailToSms;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("useSMSToEmail")]
        public bool UseSmsToEmail;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("useNumberInEmailTo")]
        public bool UseNumberInEmailTo;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SMTPServerName")]
        public string SmtpServerName;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SMTPServerPort")]
        public int SmtpServerPort;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SMTPServerUsername")]
        public string SmtpServerUsername;

        [DataMemberAttribute(Name = "PasswordSmtp", IsRequired = false)]
        [ConfigName("PasswordSmtp")]
        public string PasswordSmtp;

        /// <summary>
        /// The field is spelled StmpToAddress and has no explicit Name, so that spelling is the
        /// serialized element, while the ConfigName key is SMTPToAddress. Renaming the field would
        /// change the stored element name.
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SMTPToAddress")]
        public string StmpToAddress;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SMTPToAddressCC")]
        public string SmtpToAddressCc;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SMTPFromAddress")]
        public string SmtpFromAddress;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SMTPIsAddressInSms")]
        public bool SmtpIsAddressInSms;

        /// <summary>
        /// SmtpAuth is a free string rather than an enum, so any value the document holds is
        /// accepted when read.
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SMTPAuth")]
        public string SmtpAuth;

        /// <summary>
        /// Smtpsl, as spelled, is the contract element for the SMTPSsl key.
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SMTPSsl")]
        public bool Smtpsl;

        [DataMemberAttribute(Name = "LogInComing", IsRequired = false)]
        [ConfigName("LogInComing")]
        public bool LogInComing;

        [DataMemberAttribute(Name = "LogOutGoing", IsRequired = false)]
        [ConfigName("LogOutGoing")]
        public bool LogOutGoing;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("includePhoneInSender")]
        public bool IncludePhoneInSender;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("POP3ServerName")]
        public string Pop3ServerName;

        /// <summary>
        /// A missing POP3Port reads as 0, as do Pop3MaxMessageLength, SubjectLength and
        /// PollInterval below.
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("POP3Port")]
        public int Pop3Port;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("POP3Ssl")]
        public bool Pop3Ssl;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("POP3Username")]
        public string Pop3Username;

        /// <summary>
        /// PasswordPOP3 is the ConfigName key, and the contract element is PasswordPop3.
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("PasswordPOP3")]
        public string PasswordPop3;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("POP3NumberInSubject")]
        public bool Pop3NumberInSubject;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("POP3DeleteEmail")]
        public bool Pop3DeleteEmail;

        /// <summary>
        /// DelFilteredOnly sits beside Pop3DeleteEmail as a separate flag, and this class enforces
        /// no combination of the two.
        /// </summary>
        [DataMemberAttribute(Name = "DelFilteredOnly", IsRequired = false)]
        [ConfigName("DelFilteredOnly")]
        public bool DelFilteredOnly;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("POP3ToNumber")]
        public string Pop3ToNumber;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("POP3FromNumber")]
        public string Pop3FromNumber;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("POP3MaxMessageLength")]
        public int Pop3MaxMessageLength;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("POP3SenderAddressInSms")]
        public bool Pop3SenderAddressInSms;

        /// <summary>
        /// These are three independent flags, so any mix of true and false is valid here.
        /// </summary>
        [DataMemberAttribute(Name = "DeliveryToNetwork", IsRequired = false)]
        [ConfigName("DeliveryToNetwork")]
        public bool DeliveryToNetwork;

        [DataMemberAttribute(Name = "DeliveryToHandset", IsRequired = false)]
        [ConfigName("DeliveryToHandset")]
        public bool DeliveryToHandset;

        [DataMemberAttribute(Name = "DeliveryError", IsRequired = false)]
        [ConfigName("DeliveryError")]
        public bool DeliveryError;

        [DataMemberAttribute(Name = "SubjectLength", IsRequired = false)]
        [ConfigName("SubjectLength")]
        public int SubjectLength;

        /// <summary>
        /// SubjectEncoding is a free string, not the Charset enum used by the driver settings.
        /// </summary>
        [DataMemberAttribute(Name = "SubjectEncoding", IsRequired = false)]
        [ConfigName("SubjectEncoding")]
        public string SubjectEncoding;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("POP3ToAddr")]
        public string Pop3ToAddr;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("POP3Keywords")]
        public string Pop3Keywords;

        /// <summary>
        /// Email, File, HttpClient and Sql each declare their own PollInterval rather than sharing
        /// one through ConfigUser.
        /// </summary>
        [DataMemberAttribute(Name = "PollInterval", IsRequired = false)]
        [ConfigName("PollInterval")]
        public int PollInterval;
    }

    /// <summary>
    /// Holds five directory paths as strings, stored as given; nothing here creates or checks them.
    /// </summary>
    [DataContractAttribute(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserFile : ConfigUser
    {
        [DataMemberAttribute(Name = "DirInbox", IsRequired = false)]
        [ConfigName("DirInbox")]
        public string DirInbox;

        [DataMemberAttribute(Name = "DirOutbox", IsRequired = false)]
        [ConfigName("DirOutbox")]
        public string DirOutbox;

        [DataMemberAttribute(Name = "DirSent", IsRequired = false)]
        [ConfigName("DirSent")]
        public string DirSent;

        [DataMemberAttribute(Name = "DirNotSent", IsRequired = false)]
        [ConfigName("DirNotSent")]
        public string DirNotSent;

        [DataMemberAttribute(Name = "DirDelivered", IsRequired = false)]
        [ConfigName("DirDelivered")]
        public string DirDelivered;

        /// <summary>
        /// FileFormat is an enum, so a missing element reads as its zero value. CharacterSet below
        /// is a free string.
        /// </summary>
        [DataMemberAttribute(Name = "FileFormat", IsRequired = false)]
        [ConfigName("FileFormat")]
        public CyvaRix.Config.Types.FileFormat FileFormat;

        [DataMemberAttribute(Name = "CharacterSet", IsRequired = false)]
        [ConfigName("CharacterSet")]
        public string CharacterSet;

        [DataMemberAttribute(Name = "PollInterval", IsRequired = false)]
        [ConfigName("PollInterval")]
        public int PollInterval;
    }

    /// <summary>
    /// Declares no members, so instances carry only the inherited ConfigUser settings under this
    /// contract type.
    /// </summary>
    [DataContractAttribute(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserForwarder : ConfigUser
    {
    }

    [DataContractAttribute(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserFtp : ConfigUser
    {
    }

    /// <summary>
    /// Repeats the request, proxy and authorization members of ConfigUserColourSms as separate
    /// fields rather than inheriting them. A change to one class does not reach the other.
    /// </summary>
    [DataContractAttribute(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserHttpClient : ConfigUser
    {
        [DataMemberAttribute(Name = "TargetURL", IsRequired = false)]
        [ConfigName("TargetURL")]
        public string TargetURL;

        /// <summary>
        /// The lower-case keys useOutgoingStatus, useIncoming and usePolling map to the capitalized
        /// field names as contract elements.
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("useOutgoingStatus")]
        public bool UseOutgoingStatus;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("useIncoming")]
        public bool UseIncoming;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("usePolling")]
        public bool UsePolling;

        /// <summary>
        /// The three report URLs are stored separately, and any of them reads as null when its
        /// element is missing.
        /// </summary>
        [DataMemberAttribute(Name = "ReportURLNetwork", IsRequired = false)]
        [ConfigName("ReportURLNetwork")]
        public string ReportURLNetwork;

        [DataMemberAttribute(Name = "ReportURLHandset", IsRequired = false)]
        [ConfigName("ReportURLHandset")]
        public string ReportURLHandset;

        [DataMemberAttribute(Name = "ReportURLError", IsRequired = false)]
        [ConfigName("ReportURLError")]
        public string ReportURLError;

        /// <summary>
        /// pollUrl is a key of its own, separate from TargetURL.
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("pollUrl")]
        public string PollUrl;

        [DataMemberAttribute(Name = "RequestMethod", IsRequired = false)]
        [ConfigName("RequestMethod")]
        public CyvaRix.Config.Types.WebRequestMethod RequestMethod;

        [DataMemberAttribute(Name = "PostDataContentType", IsRequired = false)]
        [ConfigName("PostDataContentType")]
        public string PostDataContentType;

        [DataMemberAttribute(Name = "PostDataTemplateFileTextMessages", IsRequired = false)]
        [ConfigName("PostDataTemplateFileTextMessages")]
        public string PostDataTemplateFileTextMessages;

        [DataMemberAttribute(Name = "PostDataTemplateFileBinaryMessages", IsRequired = false)]
        [ConfigName("PostDataTemplateFileBinaryMessages")]
        public string PostDataTemplateFileBinaryMessages;

        [DataMemberAttribute(Name = "Proxy", IsRequired = false)]
        [ConfigName("Proxy")]
        public string Proxy;

        [DataMemberAttribute(Name = "ProxyPort", IsRequired = false)]
        [ConfigName("ProxyPort")]
        public int ProxyPort;

        [DataMemberAttribute(Name = "ProxyUser", IsRequired = false)]
        [ConfigName("ProxyUser")]
        public string ProxyUser;

        [DataMemberAttribute(Name = "ProxyPassword", IsRequired = false)]
        [ConfigName("ProxyPassword")]
        public string ProxyPassword;

        /// <summary>
        /// HttpRequestTimeout has no counterpart in ConfigUserColourSms, and a missing value reads
        /// as 0.
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("HTTPRequestTimeout")]
        public int HttpRequestTimeout;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("HTTPAuthorizationMethod")]
        public CyvaRix.Config.Types.WebAuthMethod HttpAuthorizationMethod;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("HTTPAuthorizationUser")]
        public string HttpAuthorizationUser;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("HTTPAuthorizationPassword")]
        public string HttpAuthorizationPassword;

        [DataMemberAttribute(Name = "UserAgent", IsRequired = false)]
        [ConfigName("UserAgent")]
        public string UserAgent;

        [DataMemberAttribute(Name = "PollInterval", IsRequired = false)]
        [ConfigName("PollInterval")]
        public int PollInterval;
    }

    [DataContractAttribute(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserHttpServer : ConfigUser
    {
    }

    /// <summary>
    /// Like the other empty classes in this file, this one adds nothing beyond ConfigUser.
    /// </summary>
    [DataContractAttribute(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserMsSql : ConfigUser
    {
    }

    [DataContractAttribute(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserOms : ConfigUser
    {
    }

    [DataContractAttribute(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserRss : ConfigUser
    {
    }

    /// <summary>
    /// Adds only three members. SmscCharset is a string, while MessageIdFormat and
    /// DeliveryReportAction are enums that read as their zero values when absent.
    /// </summary>
    [DataContractAttribute(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserSmpp : ConfigUser
    {
        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SMSCCharset")]
        public string SmscCharset;

        /// <summary>
        /// The contract element is MessageIdFormat, against the ConfigName key MessageIDFormat.
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("MessageIDFormat")]
        public CyvaRix.Config.Types.MessageIdFormatType MessageIdFormat;

        [DataMemberAttribute(Name = "DeliveryReportAction", IsRequired = false)]
        [ConfigName("DeliveryReportAction")]
        public CyvaRix.Config.Types.DeliveryReportAction DeliveryReportAction;
    }

    [DataContractAttribute(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserSmsPdf : ConfigUser
    {
    }

    [DataContractAttribute(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserSmsToSnmpTrap : ConfigUser
    {
    }

    [DataContractAttribute(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserSmsWall : ConfigUser
    {
    }

    [DataContractAttribute(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserSmsWcf : ConfigUser
    {
    }

    [DataContractAttribute(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserSnmpAgent : ConfigUser
    {
    }

    [DataContractAttribute(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserSnmpQuery : ConfigUser
    {
    }

    [DataContractAttribute(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserSnmpTrap : ConfigUser
    {
    }

    /// <summary>
    /// Holds a connection string, a provider name and a set of SQL statement templates stored as
    /// text. This class runs none of them.
    /// </summary>
    [DataContractAttribute(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserSql : ConfigUser
    {
        [DataMemberAttribute(Name = "DatabaseConnectionString", IsRequired = false)]
        [ConfigName("DatabaseConnectionString")]
        public string DatabaseConnectionString;

        /// <summary>
        /// DatabaseProviderType is a free string, so nothing here restricts which provider names
        /// are accepted.
        /// </summary>
        [DataMemberAttribute(Name = "DatabaseProviderType", IsRequired = false)]
        [ConfigName("DatabaseProviderType")]
        public string DatabaseProviderType;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SQLSelectSendString")]
        public string SqlSelectSendString;

        /// <summary>
        /// SqlPollMessageNum, MaxQueueSize and SqlCommandTimeout are plain ints that read as 0 when
        /// absent.
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SQLPollMessageNum")]
        public int SqlPollMessageNum;

        [DataMemberAttribute(Name = "MaxQueueSize", IsRequired = false)]
        [ConfigName("MaxQueueSize")]
        public int MaxQueueSize;

        /// <summary>
        /// The ConfigName key is all upper case, SQLCOMMANDTIMEOUT, while the contract element is
        /// SqlCommandTimeout.
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SQLCOMMANDTIMEOUT")]
        public int SqlCommandTimeout;

        /// <summary>
        /// The update and insert templates below follow the same pattern: the contract element
        /// comes from the field name, and the ConfigName key carries an upper-case SQL prefix.
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SQLUpdateSendingString")]
        public string SqlUpdateSendingString;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SQLUpdateSentString")]
        public string SqlUpdateSentString;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SQLUpdateNotSentString")]
        public string SqlUpdateNotSentString;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SQLUpdateDeliveredString")]
        public string SqlUpdateDeliveredString;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SQLUpdateUndeliveredString")]
        public string SqlUpdateUndeliveredString;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SQLInsertReceivedString")]
        public string SqlInsertReceivedString;

        /// <summary>
        /// SqlDateTimeFormat is kept as text; nothing here checks it as a format string.
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SQLDateTimeFormat")]
        public string SqlDateTimeFormat;

        [DataMemberAttribute(Name = "LogSelects", IsRequired = false)]
        [ConfigName("LogSelects")]
        public bool LogSelects;

        [DataMemberAttribute(Name = "AllowUnicodeTemplates", IsRequired = false)]
        [ConfigName("AllowUnicodeTemplates")]
        public bool AllowUnicodeTemplates;

        [DataMemberAttribute(Name = "LogUpdates", IsRequired = false)]
        [ConfigName("LogUpdates")]
        public bool LogUpdates;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("UseDailySQL")]
        public bool UseDailySql;

        /// <summary>
        /// ConnectionSending and ConnectionReceiving are separate flags, so either, both or neither
        /// may be set.
        /// </summary>
        [DataMemberAttribute(Name = "ConnectionSending", IsRequired = false)]
        [ConfigName("ConnectionSending")]
        public bool ConnectionSending;

        [DataMemberAttribute(Name = "ConnectionReceiving", IsRequired = false)]
        [ConfigName("ConnectionReceiving")]
        public bool ConnectionReceiving;

        /// <summary>
        /// These are three fixed From/To pairs rather than a list. A fourth pair would need two new
        /// fields and keys, and an unused pair reads as two nulls.
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SQLValueReplaceFrom1")]
        public string SqlValueReplaceFrom1;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SQLValueReplaceTo1")]
        public string SqlValueReplaceTo1;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SQLValueReplaceFrom2")]
        public string SqlValueReplaceFrom2;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SQLValueReplaceTo2")]
        public string SqlValueReplaceTo2;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SQLValueReplaceFrom3")]
        public string SqlValueReplaceFrom3;

        [DataMemberAttribute(IsRequired = false)]
        [ConfigName("SQLValueReplaceTo3")]
        public string SqlValueReplaceTo3;

        /// <summary>
        /// A missing element leaves this at 0.
        /// </summary>
        [DataMemberAttribute(Name = "PollInterval", IsRequired = false)]
        [ConfigName("PollInterval")]
        public int PollInterval;
    }

    /// <summary>
    /// Declares no members of its own, carrying only ConfigUser settings.
    /// </summary>
    [DataContractAttribute(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserStandard : ConfigUser
    {
    }

    /// <summary>
    /// Also adds nothing beyond ConfigUser.
    /// </summary>
    [DataContractAttribute(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserVoting : ConfigUser
    {
    }
}
