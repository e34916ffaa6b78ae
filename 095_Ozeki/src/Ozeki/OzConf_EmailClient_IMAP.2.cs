/*
 * Holds settings for a mail client that downloads messages over IMAP and sends them over SMTP,
 * building on the SMTP client settings. Each property is a DataContract member tagged with
 * OzA_Form, which places it on the General, IMAP or SMTP tab, and nested objects such as server
 * details, filters and recipient are shown at this level. The constructor fills in polling,
 * message-handling and sub-configuration defaults, while the overridden SMTP properties get no
 * value here.
 */
using Ozeki.Common;
using System.Runtime.Serialization;


namespace Ozeki
{
    [OzA_NiceTypeName("User E-mail", ShortName = "E-mail")]
    [OzA_Icon("OzSystemConfig_icon.svg", Mini16x16 = "")]
    [DataContract(Name = "OzConf_EmailClient_IMAP", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionTitle = "IMAP client settings",DescriptionLabel = "Setup your IMAP client to download and forward e-mails")]
    public class OzConf_EmailClient_IMAP : OzConf_C_EmailClient_SMTP
    {
        #region IMAP sub-definitions, fields

        /// <summary>
        /// None is the first member, with value 0, so default(DeleteType) and any unset field read
        /// as None.
        /// </summary>
        public enum DeleteType : byte
        {
            [OzA_NiceTypeName("None")]
            None,
            [OzA_NiceTypeName("All e-mails")]
            All,
            [OzA_NiceTypeName("Filtered e-mails")]
            Filtered
        }

        /// <summary>
        /// EmailBody has value 0, and the constructor gives MessageTextEnum no value, so a new
        /// configuration uses the e-mail body alone.
        /// </summary>
        public enum OzPOP3ClientTextEnum : byte
        {
            [OzA_NiceTypeName("Email body")]
            EmailBody,
            [OzA_NiceTypeName("Email subject + body")]
            EmailSubjectBody,
            [OzA_NiceTypeName("Email subject")]
            EmailSubject
        }

        [DataMember]
        [OzA_Form("IMAPServer", TabPage = "General", TabpageMode = OzA_Form.DisplayMode.ThisLevel)]
        public virtual OzConf_EmailClient_IMAPServerDetails IMAPServerDetails { get; set; }

        [DataMember]
        [OzA_Form("ImapDeleteEmail", Description = "It is advised to delete e-mails from the e-mail server once they were downloaded",
            Label = "Delete downloaded e-mails", TabPage = "IMAP", GroupBox = "Message handling", Type = typeof(OzGPC_ComboBox_Enum<DeleteType>))]
        public DeleteType DeleteDownloadedEmails { get; set; }

        [DataMember]
        [OzA_Form("IMAPMaxMessageLength", Description = "You can limit the message length. If a downloaded e-mail is longer, it will be truncated.", 
            Label = "Maximum message length", After = "characters", TabPage = "IMAP", GroupBox = "Message handling", InitParameters = new object[] {0, int.MaxValue})]
        public int MaximumMessageLength { get; set; }

        [DataMember]
        [OzA_Form("IMAPIncludeSenderInMessageText", Label = "", LabelPosition = OzA.LabelPosition.After, After = "Include sender address in message text",
            TabPage = "IMAP", GroupBox = "Message handling")]
        public bool IncludeSenderInMessageText { get; set; }

        [DataMember]
        [OzA_Form("MessageTextEnum", Label = "Message text", LabelPosition = OzA.LabelPosition.After, TabPage = "IMAP", GroupBox = "Message handling")]
        public OzPOP3ClientTextEnum MessageTextEnum { get; set; }

        [DataMember]
        [OzA_Form("BatchSize", Description = "You can configure the batch size to control how many messages are processed in one iteration.", Label="Batch size", TabPage = "IMAP", GroupBox = "Message handling", InitParameters = new object[] { 0, int.MaxValue })]
        public int BatchSize { get; set; }

        [DataMember]
        [OzA_Form("Recipient", TabPage = "IMAP", TabpageMode = OzA_Form.DisplayMode.ThisLevel)]
        public virtual Ozeki.OzConf_EmailClient_Recipient Recipient { get; set; }

        [DataMember]
        [OzA_Form("Filters", TabPage = "IMAP", TabpageMode = OzA_Form.DisplayMode.ThisLevel)]
        public virtual OzConf_EmailClient_Filters Filters { get; set; }

        #endregion

        #region SMTP overrides, fields

        /// <summary>
        /// Overriding the base SMTP properties places them on the SMTP tab. Because property access
        /// dispatches virtually, any value the base constructor assigns through SMTPServer,
        /// AddressTo, AddressFrom or EmailSubject is kept by these overrides.
        /// </summary>
        [DataMember]
        [OzA_Form("SMTPServer", TabPage = "SMTP", TabpageMode = OzA_Form.DisplayMode.ThisLevel)]
        public override OzConf_EmailClient_SMTPServerDetails SMTPServer { get; set; }

        [DataMember]
        [OzA_Form("StatusReports", TabPage = "SMTP", TabpageMode = OzA_Form.DisplayMode.ThisLevel)]
        public virtual OzConf_EmailClient_StatusReports StatusReports { get; set; }

        [DataMember]
        [OzA_Form("SMTPAddressTo", TabPage = "SMTP", TabpageMode = OzA_Form.DisplayMode.ThisLevel)]
        public override OzConf_EmailClient_AddressTo AddressTo { get; set; }

        [DataMember]
        [OzA_Form("SMTPAddressFrom", TabPage = "SMTP", TabpageMode = OzA_Form.DisplayMode.ThisLevel)]
        public override OzConf_EmailClient_AddressFrom AddressFrom { get; set; }

        [DataMember]
        [OzA_Form("EmailSubject", TabPage = "SMTP", TabpageMode = OzA_Form.DisplayMode.ThisLevel)]
        public override OzConf_EmailClient_EmailSubject EmailSubject { get; set; }

        [DataMember]
        [OzA_Form("PollingEngine")]
        public OzConf_PollingEngine PollingEngine { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Runs only for new objects: DataContractSerializer creates instances without calling
        /// constructors, so members missing from stored data deserialize as null or zero rather
        /// than as these defaults.
        /// </summary>
        public OzConf_EmailClient_IMAP()
        {
            //Polling
            PollingEngine = new OzConf_PollingEngine();
            // Replaces whatever values OzConf_PollingEngine starts with: the interval becomes 10
            // and the polling log is turned on.
            PollingEngine.PollingInterval = 10;
            PollingEngine.UsePollingLog = true;
            
            //IMAP Message handling
            DeleteDownloadedEmails = DeleteType.None;
            // Both defaults lie inside the 0 and int.MaxValue pair passed as InitParameters on
            // their form fields.
            MaximumMessageLength = 800;
            BatchSize = 1000;
            
            //Sub-configs
            Filters = new OzConf_EmailClient_Filters();
            Recipient = new OzConf_EmailClient_Recipient();
            StatusReports = new OzConf_EmailClient_StatusReports();
            IMAPServerDetails = new OzConf_EmailClient_IMAPServerDetails();
        }

        #endregion
    }
}
