/*
 * Holds the settings for the SMTP server protocol layer: authentication mode, SSL method,
 * attachment folder, recipient and message-text handling, and an age filter for incoming mail. The
 * constructor fills in defaults and prepares the attachments directory. OzSrv_Email_SMTP passes
 * this object to the SMTP layer of its protocol stack, and first sets the runtime STARTTLS flag on
 * it. SMTPAuthenticationMethod also decides whether that service uses a single shared account.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using System.Net.Mail;
using System.Runtime.Serialization;

using Ozeki.Network.Email;
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name = "OzConf_P_EmailSmtpServer", Namespace = "Ozeki")]
    public class OzConf_P_EmailSmtpServer : OzConf_P
    {
        /// <summary>
        /// None makes OzSrv_Email_SMTP accept every login and map all senders to its default
        /// "SmtpServer" user. The other modes make it run real authentication.
        /// </summary>
        public enum AuthMode
        {
            [OzA_NiceTypeName("No authentication")]
            None,
            [OzA_NiceTypeName("SMTP authentication")]
            SMTP,
            [OzA_NiceTypeName("Ozeki E-mail header authentication")]
            Ozeki
        }

        /// <summary>
        /// STARTTLS enables simple passthrough on the service's SSL layer, while SSL_TLS disables
        /// it; see CreateProtocolStack in OzSrv_Email_SMTP.
        /// </summary>
        public enum ConnectionSecurity
        {
            [OzA_NiceTypeName("STARTTLS")]
            STARTTLS,
            [OzA_NiceTypeName("SSL/TLS")]
            SSL_TLS
        }

        [DataMember]
        [OzA_NiceTypeName("Authentication")]
        [OzA_Form("RequireSMTPAuthentication", Label = "Authentication", Type = typeof(OzGPC_ComboBox_Enum<AuthMode>), Order = 50, GroupBox = "User authentication", TabPage = "General", 
            Popup = "If <b>'No authentication'</b> is selected the SmtpServer user will handle all incoming e-mail." +
                "<BR><BR>If <b>SMTP authentication</b> is used the 250-AUTH message will be used in SMTP transactions. " +
                "<BR><BR>If <b>Ozeki E-mail header authentication</b> is selected, the x-ozeki-auth: user; pass e-mail header is expected.",
            Description = "Enable SMTP user authentication. This option is useful for protecting your SMTP service from unwanted incoming e-mail messages.")]
        public AuthMode SMTPAuthenticationMethod { get; set; }

        /// <summary>
        /// Backing value for TooOldHours. It is not itself a data member; it is persisted through
        /// the property, whose getter normalizes it.
        /// </summary>
        int _toooldhours;

        /// <summary>
        /// Runtime-only flag with no DataMember. CreateProtocolStack sets it to true only when SSL
        /// is in use and the method is STARTTLS, and to false otherwise.
        /// </summary>
        public bool STARTTLS;

        [DataMember]
        [OzA_Form("CanLog", Label = "", Type = typeof(OzGPC_CheckBox), Order = 1001, GroupBoxHidden = true, GroupBox = "Log level", TabPage = "Advanced", After = "Log communication at SMTP protocol layer.")]
        public override bool CanLogCommunication { get; set; }

        [DataMember]
        [OzA_Form("Attachments", Label = "", Type = typeof(OzGPC_TextBox), Order = 1004, GroupBoxHidden = true, GroupBox = "Attachments", TabPage = "Advanced", CSSStyle = "width: 335px", Description = "Please provide the directory where e-mail attachments should be saved.")]
        public string AttachmentsDir { get; set; }

        [DataMember]
        [OzA_Form("PhoneNumberLocation", Label = "To address", LabelPosition = OzA.LabelPosition.Before, Type = typeof(OzGPC_ComboBox_Enum<OzEnumEmailRecipientType>), GroupBoxHidden = true, Description = "Select the recipient address processing method", Order = 1005, GroupBox = "Recipient", TabPage = "Advanced")]
        public OzEnumEmailRecipientType EmailRecipeintType { get; set; }

        [DataMember]
        [OzA_Form("UseInternationalPhoneNumberPrefix", Label = "", LabelPosition = OzA.LabelPosition.Before, After = "Add + sign to phone number", Type = typeof(OzGPC_CheckBox), Order = 1006, GroupBox = "Recipient", TabPage = "Advanced")]
        public bool UseInternationalPhoneNumberPrefix { get; set; }

        [DataMember]
        [OzA_Form("UseMessageText", Label = "Use", Description = "When an e-mail is received it is converted into an Ozeki message, which can be forwarded to other connections, such as SMS. Please select which parts of the e-mail should be included in this message", Order = 1010, GroupBox = "Message text", TabPage = "Advanced")]
        public OzSendAsSMS UseMessageText { get; set; }

        [DataMember]
        [OzA_Form("IsLimitMessageLength", Label = "", LabelPosition = OzA.LabelPosition.Before, Description = "The message text length can be limited. This is usefull, because e-mails can be very long.", After = "Limit message length to", Order = 1011, GroupBox = "Message text", TabPage = "Advanced")]
        public bool IsLimitMessageLength { get; set; }

        /// <summary>
        /// Used together with IsLimitMessageLength, and defaults to 1000 characters in the
        /// constructor.
        /// </summary>
        [DataMember]
        [OzA_Form("LimitMessageLength", Label = "Maximum length", After = "characters", Order = 1012, GroupBoxHidden = true, GroupBox = "Message text", TabPage = "Advanced")]
        public int LimitMessageLength { get; set; }

        /// <summary>
        /// Enables the age check whose threshold is TooOldHours.
        /// </summary>
        [DataMember]
        [OzA_Form("UseDateFilter", Label = "", LabelPosition = OzA.LabelPosition.Before, Type = typeof(OzGPC_CheckBox), After = "Do not accept old e-mails", Description = "E-mail messages can stay in the network for prolonged period of time. Enable the following option to prevent Ozeki from accepting old e-mail messages.", Order = 1110, GroupBox = "Date filter", TabPage = "Advanced")]
        public bool UseDateFilter { get; set; }

        [DataMember]
        [OzA_Form("TooOldHours", Label = "Reject e-mails older then", Order = 1120, GroupBox = "Date filter", TabPage = "Advanced", GroupBoxHidden = true, After = "hours", Popup = "If an e-mail that is older then this period comes in, it will not be forwarded to the Ozeki message engine.")]
        public int TooOldHours
        {
            get
            {
                // Out-of-range values are corrected on read, not on write, and the corrected value
                // is stored back. For example, 0 (including the unset default) becomes 4, 1500
                // becomes 4, and 24 stays 24. The setter accepts anything, so a persisted 0 still
                // reads as 4.
                if (_toooldhours < 1)
                {
                    _toooldhours = 4;
                }
                if (_toooldhours > 1000)
                {
                    _toooldhours = 4;
                }
                return _toooldhours;
            }
            set
            {
                _toooldhours = value;
            }
        }

        [DataMember]
        [OzA_Form("SSLConnectionMethod", Label = "Method", Type = typeof(OzGPC_ComboBox_Enum<ConnectionSecurity>), Description = "Please select the SMTP connection security method", GroupBox = "SSL", TabPage = "Advanced")]
        public ConnectionSecurity SSLConnectionMethod { get; set; }

        /// <summary>
        /// The base name "SMTP server" identifies this protocol configuration.
        /// </summary>
        public OzConf_P_EmailSmtpServer()
            : base("SMTP server")
        {
            CanLogCommunication = false;

            // The attachment folder defaults to Communication/Servers/SMTP/Attachments under
            // ZenbeNex.DataDir. It is passed to ZenbeNex.CreateDirIfNe whenever a config object is
            // constructed, including before any user edits it.
            AttachmentsDir = Path.Combine(ZenbeNex.DataDir, "Communication", "Servers", "SMTP", "Attachments");
            ZenbeNex.CreateDirIfNe(AttachmentsDir);
         
            // The defaults are no authentication, bodies limited to 1000 characters, subject and
            // body used as message text, and STARTTLS as the SSL method.
            SMTPAuthenticationMethod = AuthMode.None;
            IsLimitMessageLength = true;
            LimitMessageLength = 1000;
            UseMessageText = OzSendAsSMS.SubjectAndBody;
            SSLConnectionMethod = ConnectionSecurity.STARTTLS;
        }
    }
}
