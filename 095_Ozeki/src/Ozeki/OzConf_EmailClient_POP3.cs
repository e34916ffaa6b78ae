/*
 * Holds the settings of the POP3 e-mail client: server, message handling, recipients, filters,
 * SMTP reporting and polling. DataMember attributes make each property part of the stored
 * configuration, and OzA_Form attributes place it on the General, POP3 or SMTP tab of the settings
 * form. Two nested enums define the delete mode and how message text is built from subject and
 * body. The constructor fills in the defaults for a new configuration.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Ozeki
{
    // ==================================================
    // POP3 client - Configuration
    // ==================================================
    [OzA_NiceTypeName("User E-mail", ShortName = "E-mail")]
    [OzA_Icon("OzSystemConfig_icon.svg", Mini16x16 = "")]
    [DataContract(Name = "OzConf_EmailClient_POP3", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionTitle = "POP3 client settings", DescriptionLabel = "Setup your POP3 client to download and forward e-mails")]
    public class OzConf_EmailClient_POP3 : OzConf_C_EmailClient_SMTP
    {
        // ------------------------------ POP3 server ------------------------------
        [DataMember]
        [OzA_Form("POP3Server", TabPage = "General", TabpageMode = OzA_Form.DisplayMode.ThisLevel)]
        public virtual OzConf_EmailClient_POP3ServerDetails POP3Server
        {
            // Connection details for the POP3 server, shown at this level on the General tab; a
            // new instance is created in the constructor.
            get;
            set;
        }
        // ------------------------------ Delete ------------------------------
        public enum DeleteType : byte
        {
            /// <summary>
            /// Stored as a byte; the display names come from the attributes on each value.
            /// </summary>
            [OzA_NiceTypeName("None")]
            None,
            [OzA_NiceTypeName("All e-mails")]
            All,
            [OzA_NiceTypeName("Filtered e-mails")]
            Filtered
        }


        /// <summary>
        /// Defaults to None in the constructor, so downloaded e-mails stay on the server until this
        /// is changed.
        /// </summary>
        [DataMember]
        [OzA_Form("POP3DeleteEmail", Description = "It is advised to delete e-mails from the e-mail server once they were downloaded", Label = "Delete downloaded e-mails", TabPage = "POP3", GroupBox = "Message handling", Type = typeof(OzGPC_ComboBox_Enum<DeleteType>))]
        public DeleteType DeleteDownloadedEmails
        {
            get;
            set;
        }
        // ------------------------------ Maximum message length ------------------------------
        [DataMember]
        [OzA_Form("POP3MaxMessageLength", Description = "You can limit the message length. If a downloaded e-mail is longer, it will be truncated.", Label = "Maximum message length", After = "characters", TabPage = "POP3", GroupBox = "Message handling", InitParameters = new object[] { 0, int.MaxValue })]
        public int MaximumMessageLength
        {
            // The form allows 0 up to int.MaxValue; the constructor sets 800.
            get;
            set;
        }

        // ------------------------------ Include sender address in message text ------------------------------

        [DataMember]
        [OzA_Form("POP3IncludeSenderInMessageText", Label = "", LabelPosition = OzA.LabelPosition.After, After = "Include sender address in message text", TabPage = "POP3", GroupBox = "Message handling")]
        public bool IncludeSenderInMessageText
        {
            // Off by default, since the constructor does not set it and bool starts as false.
            get;
            set;
        }
        // ------------------------------ Message text ------------------------------
        public enum OzPOP3ClientTextEnum : byte
        {
            /// <summary>
            /// Picks what the message text is built from: body only, subject then body, or subject
            /// only.
            /// </summary>
            [OzA_NiceTypeName("Email body")]
            EmailBody,
            [OzA_NiceTypeName("Email subject + body")]
            EmailSubjectBody,
            [OzA_NiceTypeName("Email subject")]
            EmailSubject
        }

        [DataMember]
        [OzA_Form("MessageTextEnum", Label = "Message text", LabelPosition = OzA.LabelPosition.After, TabPage = "POP3", GroupBox = "Message handling")]
        public OzPOP3ClientTextEnum MessageTextEnum
        {
            // Not set in the constructor, so it starts at EmailBody, the first enum value.
            get;
            set;
        }


        // ------------------------------ Batch size ------------------------------
        [DataMember]
        [OzA_Form("BatchSize", Description = "It can configure the batch size to control how many messages are processed in one iteration.", Label = "Batch size", TabPage = "POP3", GroupBox = "Message handling", InitParameters = new object[] { 0, int.MaxValue })]
        public int BatchSize
        {
            // The form allows 0 up to int.MaxValue; the constructor sets 100.
            get;
            set;
        }
        // ------------------------------ Recipient -------------------------- 
        [DataMember]
        [OzA_Form("Recipient", TabPage = "POP3", TabpageMode = OzA_Form.DisplayMode.ThisLevel)]
        public virtual OzConf_EmailClient_Recipient Recipient
        {
            // Recipient settings object, created empty in the constructor and shown on the POP3
            // tab.
            get;
            set;
        }
        // ------------------------------ Filters for downloaded e-mails -------------------------- 
        [DataMember]
        [OzA_Form("Filters", TabPage = "POP3", TabpageMode = OzA_Form.DisplayMode.ThisLevel)]
        public virtual OzConf_EmailClient_Filters Filters
        {
            // Filter settings for downloaded e-mails, created empty in the constructor.
            get;
            set;
        }

        // ------------------------------ SMTP server ------------------------------
        [DataMember]
        [OzA_Form("SMTPServer", TabPage = "SMTP", TabpageMode = OzA_Form.DisplayMode.ThisLevel)]
        public override OzConf_EmailClient_SMTPServerDetails SMTPServer
        {
            // Overrides the base property to give it serialization and placement on the SMTP tab;
            // this constructor does not assign it, nor the address and subject overrides below.
            get;
            set;
        }
        // ------------------------------ Status reports ------------------------------
        [DataMember]
        [OzA_Form("StatusReports", TabPage = "SMTP", TabpageMode = OzA_Form.DisplayMode.ThisLevel)]
        public virtual OzConf_EmailClient_StatusReports StatusReports
        {
            // Status report settings, created in the constructor and shown on the SMTP tab.
            get;
            set;
        }
        // ------------------------------ Address to ------------------------------
        [DataMember]
        [OzA_Form("SMTPAddressTo", TabPage = "SMTP", TabpageMode = OzA_Form.DisplayMode.ThisLevel)]
        public override OzConf_EmailClient_AddressTo AddressTo
        {
            get;
            set;
        }
        // ------------------------------ Address from ------------------------------
        [DataMember]
        [OzA_Form("SMTPAddressFrom", TabPage = "SMTP", TabpageMode = OzA_Form.DisplayMode.ThisLevel)]
        public override OzConf_EmailClient_AddressFrom AddressFrom
        {
            get;
            set;
        }
        // ------------------------------ E-mail subject ------------------------------
        [DataMember]
        [OzA_Form("EmailSubject", TabPage = "SMTP", TabpageMode = OzA_Form.DisplayMode.ThisLevel)]
        public override OzConf_EmailClient_EmailSubject EmailSubject
        {
            get;
            set;
        }

        // ------------------------------ Polling engine -------------------------- 
        [DataMember]
        [OzA_Form("PollingEngine")]
        public OzConf_PollingEngine PollingEngine
        {
            // Controls the polling schedule; created in the constructor.
            get;
            set;
        }

        public OzConf_EmailClient_POP3()
        {
            this.PollingEngine = new OzConf_PollingEngine();
            // Sets the polling interval to 10 and turns on the polling log for new configurations.
            this.PollingEngine.PollingInterval = 10;
            this.PollingEngine.UsePollingLog = true;
            this.DeleteDownloadedEmails = DeleteType.None;
            this.MaximumMessageLength = 800;
            this.BatchSize = 100;
            this.Filters = new OzConf_EmailClient_Filters();
            this.Recipient = new OzConf_EmailClient_Recipient();
            this.StatusReports = new OzConf_EmailClient_StatusReports();
            this.POP3Server = new OzConf_EmailClient_POP3ServerDetails();
        }

    }

}
