using System;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    #region OzGPC_Button_MailboxReset
    /// <summary>
    /// Button that clears the mailbox cache of an IMAP e-mail client.
    /// </summary>
    internal class OzGPC_Button_MailboxReset : OzGPC_Button, IInput, IName
    {
        #region Construct / Free
        /// <summary>
        /// Constructs a new instance of OzGPC_Button_MailboxReset class using the parameters specified.
        /// </summary>
        public OzGPC_Button_MailboxReset() : base("Mailbox reset")
        {
        }
        #endregion

        /// <summary>
        /// Null until SetValue receives an OzC_EmailClient_IMAP, so clicks before that do nothing.
        /// </summary>
        private OzC_EmailClient_IMAP _emailClient;

        #region OzGPC_Button Implementation

        /// <summary>
        /// Call this method when this GPC is clicked.
        /// </summary>
        /// <param name="e">Ajax update parameters</param>
        /// <returns>OzEventPropagation</returns>
        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            // Clear the cache of the e-mail client.
            if (_emailClient != null)
            {
                // Clears the cache of the client last passed to SetValue.
                _emailClient.ClearCache();
            }

            // Do not propagate
            return OzEventPropagation.Kill;
        }

        #endregion

        #region IName / IInput Implementation

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Sets the e-mail client whose mailbox is reset.
        /// </summary>
        /// <param name="value">The IMAP e-mail client</param>
        public void SetValue(object value)
        {
            OzC_EmailClient_IMAP emailClient = value as OzC_EmailClient_IMAP;
            if (emailClient == null)
            {
                // A null value or an object of any other type makes "as" yield null and is
                // ignored, so a client set earlier stays in place.
                return;
            }
            _emailClient = emailClient;
        }

        /// <summary>
        /// Passes the incoming value through unchanged.
        /// </summary>
        /// <param name="request">Request parameters</param>
        /// <param name="sender">Sender</param>
        /// <param name="from">Incoming value</param>
        /// <param name="to">Parsed value</param>
        /// <returns>Always true</returns>
        public bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            // No conversion is done: the posted string is handed back unchanged and parsing never
            // fails.
            to = from;
            return true;
        }

        #endregion
    }
    #endregion

    #region OzConf_EmailClient_IMAP

    #region OzConf_EmailClient_IMAPServerDetails
    /// <summary>
    /// IMAP server configuration class.
    /// </summary>
    [DataContract(Name = "OzConf_EmailClient_IMAPServerDetails", Namespace = "Ozeki")]
    public class OzConf_EmailClient_IMAPServerDetails : OzManagedItem
    {
        /// <summary>
        /// Shared by every field below, so the whole server block shows in one group box on the
        /// General tab.
        /// </summary>
        private const string groupBox = "IMAP Server";
        private const string tabPage = "General";
        /// <summary>
        /// The available security methods for the IMAP server connection.
        /// </summary>
        public enum SecurityType : byte
        {
            /// <summary>
            /// SSL/TLS cryptography is used.
            /// </summary>
            [OzA_NiceTypeName("SSL/TLS")]
            Ssl = 0,
            /// <summary>
            /// No cryptography is used, not secure, but fastest.
            /// </summary>
            [OzA_NiceTypeName("None")]
            None = 1
        }

        /// <summary>
        /// Backing fields let each setter raise a change notification. Password is an auto-property
        /// and raises none.
        /// </summary>
        private string _host;
        private int _port;
        private SecurityType _security;
        private string _username;

        /// <summary>
        /// Gets or sets the IMAP host.
        /// </summary>
        /// <value>Hostname or IP of IMAP server.</value>
        [DataMember]
        [OzA_Form("IMAPHost", Label = "Host", Type = typeof(OzGPC_TextBox), GroupBox = groupBox, TabPage = tabPage, Order = -1, Description = "Please enter the IMAP server settings.")]
        public virtual string Host
        {
            get { return _host; }
            set
            {
                _host = value;
                // The notification uses the form name "IMAPHost", not the property name. The other
                // setters follow the same rule with their own form names.
                CallOnPropertyChanged("IMAPHost");
            }
        }

        /// <summary>
        /// Gets or sets the IMAP port.
        /// </summary>
        /// <value>Port of IMAP server.</value>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_Port))]
        [OzA_Form("IMAPPort", Type = typeof(OzGPC_PortEditor), Label = "Port", GroupBox = groupBox, TabPage = tabPage, Popup = "143 - Standad connections<BR>993 - SSL/TLS")]
        public virtual int Port
        {
            get { return _port; }
            set
            {
                // There is no range check here; the port limits come from OzValidator_Port on the
                // form.
                _port = value;
                CallOnPropertyChanged("IMAPPort");
            }
        }

        /// <summary>
        /// Gets or sets the IMAP security.
        /// </summary>
        /// <value>IMAP server security.</value>
        [DataMember]
        [OzA_Form("IMAPSecurity", Label = "IMAP Security", Type = typeof(OzGPC_ComboBox_Enum<SecurityType>), GroupBox = groupBox, TabPage = tabPage)]
        public virtual SecurityType Security
        {
            get { return _security; }
            set
            {
                _security = value;
                CallOnPropertyChanged("IMAPSecurity");
            }
        }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>Username for IMAP.</value>
        [DataMember]
        [OzA_Form("IMAPUsername", Label = "Username", Type = typeof(OzGPC_TextBox), InitParameters = new object[] { "", "", "Username" }, GroupBox = groupBox, TabPage = tabPage)]
        public virtual string Username
        {
            get { return _username; }
            set
            {
                _username = value;
                CallOnPropertyChanged("IMAPUsername");
            }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password for IMAP.</value>
        [DataMember]
        [OzA_Form("IMAPPassword", GroupBox = groupBox, TabPage = tabPage)]
        public OzPassword Password { get; set; }

        /// <summary>
        /// Constructs a new OzConf_EmailClient_IMAPServerDetails instance, using default configuration.
        /// </summary>
        public OzConf_EmailClient_IMAPServerDetails()
        {
            // default connection
            Host = "imap.mydomain.com";
            // DataContractSerializer does not run constructors, so these defaults apply only to
            // new instances. Members missing from stored data load as null or 0. Port 993 pairs
            // with the Ssl default, as the Port popup lists 993 for SSL/TLS and 143 for standard
            // connections.
            Port = 993;
            Security = SecurityType.Ssl;
            Username = String.Empty;
            // Credentials are empty by default. The password goes through OzPassword's explicit
            // conversion from string.
            Password = (OzPassword)String.Empty;
        }
    }
    #endregion

    /// <summary>
    /// Settings of IMAP client.
    /// </summary>
    [OzA_NiceTypeName("User E-mail", ShortName="E-mail")]
	[OzA_Icon("OzSystemConfig_icon.svg", Mini16x16="")]
    [DataContract(Name = "OzConf_EmailClient_IMAP", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionTitle = "IMAP client settings",
        DescriptionLabel="Setup your IMAP client to download and forward e-mails")]
    public class OzConf_EmailClient_IMAP : OzConf_C_EmailClient_SMTP
    {
        #region DeleteType
        /// <summary>
        /// A type for supported e-mail deleting options.
        /// </summary>
        public enum DeleteType : byte {
            /// <summary>
            /// None of the e-mails are deleted.
            /// </summary>
            [OzA_NiceTypeName("None")]
            None,
            /// <summary>
            /// All e-mails are deleted.
            /// </summary>
            [OzA_NiceTypeName("All e-mails")]
            All,
            /// <summary>
            /// Only filtered e-mails are deleted.
            /// </summary>
            [OzA_NiceTypeName("Filtered e-mails")]
            Filtered
        }
        #endregion

        #region OzPOP3ClientTextEnum

        /// <summary>
        /// A type of supported message text.
        /// </summary>
        public enum OzPOP3ClientTextEnum : byte {
            /// <summary>
            /// E-mail body is used for message text.
            /// </summary>
            [OzA_NiceTypeName("Email body")]
            EmailBody = 0,
            /// <summary>
            /// E-mail subject and body is used for message text.
            /// </summary>
            [OzA_NiceTypeName("Email subject + body")]
            EmailSubjectBody,
            /// <summary>
            /// E-mail subject is used for message text.
            /// </summary>
            [OzA_NiceTypeName("Email subject")]
            EmailSubject
        }
        #endregion

        #region IMAPServerDetails
        /// <summary>
        /// Gets or sets the instance of IMAP Server Details.
        /// </summary>
        /// <value>IMAP Server Details.</value>
        [DataMember]
        [OzA_Form("IMAPServer", TabPage = "General", TabpageMode = OzA_Form.DisplayMode.Partial)]
        public virtual OzConf_EmailClient_IMAPServerDetails IMAPServerDetails { get; set; }
        #endregion

        #region DeleteDownloadedEmails
        /// <summary>
        /// Gets or sets deleting downloaded e-mails.
        /// </summary>
        /// <value>Configuration for deleting downloaded e-mails.</value>
        [DataMember]
        [OzA_Form("ImapDeleteEmail", Description = "It is advised to delete e-mails from the e-mail server once they were downloaded",
            Label = "Delete downloaded e-mails", TabPage = "IMAP", GroupBox = "Message handling", Type = typeof(OzGPC_ComboBox_Enum<DeleteType>))]
        public OzConf_EmailClient_IMAP.DeleteType DeleteDownloadedEmails { get; set; }
        #endregion

        #region Maximum Message Length
        /// <summary>
        /// Gets or sets Maximum Message Length.
        /// </summary>
        /// <value>Maximum Message Length.</value>
        [DataMember]
        [OzA_Form("IMAPMaxMessageLength", Description = "You can limit the message length. If a downloaded e-mail is longer, it will be truncated.",
            Label = "Maximum message length", After = "characters", TabPage = "IMAP", GroupBox = "Message handling", InitParameters = new object[] { 0, Int32.MaxValue })]
        public int MaximumMessageLength { get; set; }
        #endregion

        #region IncludeSenderInMessageText
        /// <summary>
        /// Gets or sets include "sender address in incoming message" option.
        /// </summary>
        /// <value>Include "sender address in incoming message" option.</value>
        [DataMember]
        [OzA_Form("IMAPIncludeSenderInMessageText", Label = "", LabelPosition = OzA.LabelPosition.Before,
            After = "Include sender address in message text", TabPage = "IMAP", GroupBox = "Message handling")]
        public bool IncludeSenderInMessageText { get; set; }
        #endregion

        #region MessageTextEnum
        /// <summary>
        /// Gets or sets the Message Text Enum.
        /// </summary>
        /// <value>The Message Text Enum.</value>
        [DataMember]
        [OzA_Form("MessageTextEnum", Label = "Message text", LabelPosition = OzA.LabelPosition.Before, TabPage = "IMAP", GroupBox = "Message handling")]
        public OzConf_EmailClient_IMAP.OzPOP3ClientTextEnum MessageTextEnum { get; set; }
        #endregion

        #region batchSize
        /// <summary>
        /// Gets or sets batch size for incoming messages.
        /// </summary>
        /// <value>Batch size for incoming messages.</value>
        [DataMember]
        [OzA_Form("BatchSize", Description = "You can configure the batch size to control how many messages are processed in one iteration.",
            Label = "Batch size", TabPage = "IMAP", GroupBox = "Message handling", InitParameters = new object[] { 0, Int32.MaxValue })]
        public int BatchSize { get; set; }
        #endregion

        #region Recipient
        /// <summary>
        /// Gets or sets the recipient.
        /// </summary>
        /// <value>The recipient.</value>
        [DataMember]
        [OzA_Form("Recipient", TabPage = "IMAP", TabpageMode = OzA_Form.DisplayMode.Partial)]
        public virtual OzConf_EmailClient_Recipient Recipient { get; set; }
        #endregion

        #region Filters
        /// <summary>
        /// Gets or sets the filters.
        /// </summary>
        /// <value>The filters.</value>
        [DataMember]
        [OzA_Form("Filters", TabPage = "IMAP", TabpageMode = OzA_Form.DisplayMode.Partial)]
        public virtual OzConf_EmailClient_Filters Filters { get; set; }
        #endregion

        #region SMTPServer

        /// <summary>
        /// Gets or sets the SMTP server.
        /// </summary>
        /// <value>The SMTP server.</value>
        [DataMember]
        [OzA_Form("SMTPServer", TabPage = "SMTP", TabpageMode = OzA_Form.DisplayMode.Partial)]
        public override OzConf_EmailClient_SMTPServerDetails SMTPServer { get; set; }

        #endregion

        #region StatusReports

        /// <summary>
        /// Gets or sets the status reports.
        /// </summary>
        /// <value>The status reports.</value>
        [DataMember]
        [OzA_Form("StatusReports", TabPage = "SMTP", TabpageMode = OzA_Form.DisplayMode.Partial)]
        public virtual OzConf_EmailClient_StatusReports StatusReports { get; set; }

        #endregion

        #region AddressTo

        /// <summary>
        /// Gets or sets the address to.
        /// </summary>
        /// <value>The address to.</value>
        [DataMember]
        [OzA_Form("SMTPAddressTo", TabPage = "SMTP", TabpageMode = OzA_Form.DisplayMode.Partial)]
        public override OzConf_EmailClient_AddressTo AddressTo { get; set; }

        #endregion

        #region AddressFrom

        /// <summary>
        /// Gets or sets the address from.
        /// </summary>
        /// <value>The address from.</value>
        [DataMember]
        [OzA_Form("SMTPAddressFrom", TabPage = "SMTP", TabpageMode = OzA_Form.DisplayMode.Partial)]
        public override OzConf_EmailClient_AddressFrom AddressFrom { get; set; }

        #endregion

        /// <summary>
        /// Polling Engine
        /// </summary>
        [DataMember]
        [OzA_Form("PollingEngine")]
        public OzConf_PollingEngine PollingEngine { get; set; }

        /// <summary>
        /// Email Subject
        /// </summary>                
        [DataMember] [OzA_Form("EmailSubject", TabPage = "SMTP", TabpageMode = OzA_Form.DisplayMode.Partial)]
        public override OzConf_EmailClient_EmailSubject EmailSubject { get; set; }

        /// <summary>
        /// Constructs a new OzConf_EmailClient_IMAP instance, using default configuration.
        /// </summary>
        public OzConf_EmailClient_IMAP()
        {
            // init jobs schedule
            PollingEngine = new OzConf_PollingEngine();
            // Set right after creating the engine, replacing the engine's own values. As with the
            // server details, a deserialized config gets only what was stored, not these defaults.
            PollingEngine.PollingInterval = 10;
            PollingEngine.UsePollingLog = true;
            // Other
            DeleteDownloadedEmails = DeleteType.None;
            // Longer downloaded e-mails are cut to 800 characters. The form allows 0 to
            // Int32.MaxValue.
            MaximumMessageLength = 800;
            // Up to 1000 messages are handled per processing iteration, within the form's 0 to
            // Int32.MaxValue range.
            BatchSize = 1000;
            // filters
            Filters = new OzConf_EmailClient_Filters();
            // recipient parameters
            Recipient = new OzConf_EmailClient_Recipient();
            // status reports
            StatusReports = new OzConf_EmailClient_StatusReports();
            // Define IMAP Server Details
            IMAPServerDetails = new OzConf_EmailClient_IMAPServerDetails();
        }
    }
    #endregion
}
