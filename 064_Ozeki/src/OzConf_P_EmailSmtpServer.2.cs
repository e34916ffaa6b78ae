/*
 * Holds the SMTP server protocol settings: authentication mode, attachment folder, recipient
 * handling, which parts of an e-mail become message text, a length limit, a date filter and
 * connection security. Each setting is a data member with form attributes that place it on a
 * configuration tab. The constructor fills in defaults and creates the attachments folder on disk.
 * The SMTP service reads the authentication mode to decide whether logins are checked, and sets
 * the STARTTLS flag from the chosen security method.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// This class contains protocol related options, needed for the OzP_EmailSmtpServer class.
	/// </summary>
	[Serializable()]
	[DataContract(Name = "OzConf_P_EmailSmtpServer", Namespace = "Ozeki")]
	public class OzConf_P_EmailSmtpServer : OzConf_P
	{
		/// <summary>
		/// With None the service accepts every login and routes all mail to its default SmtpServer
		/// user. With SMTP or Ozeki it runs the configured authentication provider on each login.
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
		/// Read only when the service uses SSL. STARTTLS also sets the STARTTLS flag and SSL
		/// passthrough, while SSL_TLS only initializes the SSL layer.
		/// </summary>
		public enum ConnectionSecurity
		{
			[OzA_NiceTypeName("STARTTLS")]
			STARTTLS,
			[OzA_NiceTypeName("SSL/TLS")]
			SSL_TLS
		}
		public OzConf_P_EmailSmtpServer()
			: base("SMTP server")
		{
			// Logging at this layer is off by default; the Advanced tab checkbox can turn it on.
			CanLogCommunication = false;
			// Constructing the object has a file-system side effect: the default attachments
			// folder under the data directory is created if it does not exist yet.
			var dir = System.IO.Path.Combine(ZenbeNex.DataDir, @"Communication", "Servers", "SMTP", "Attachments");
			ZenbeNex.CreateDirIfNe(dir);
			AttachmentsDir = dir;
			SMTPAuthenticationMethod = AuthMode.None;
			// By default, text built from an e-mail is capped at 1000 characters and uses both
			// subject and body.
			IsLimitMessageLength = true;
			LimitMessageLength = 1000;
			UseMessageText = OzSendAsSMS.SubjectAndBody;
			SSLConnectionMethod = ConnectionSecurity.STARTTLS;
		}

		/// <summary>
		/// Backing field for TooOldHours, read only through its getter, which repairs out-of-range
		/// values.
		/// </summary>
		int _toooldhours;
		/// <summary>
		/// Not a data member and not on the form. The SMTP service sets it in CreateProtocolStack
		/// from UseSSL and SSLConnectionMethod, so its value means something only after the stack
		/// is built.
		/// </summary>
		public bool STARTTLS;



		[DataMember]
		[OzA_NiceTypeName("Authentication")]
		[OzA_Form("RequireSMTPAuthentication", Label = "Authentication", Type = typeof(OzGPC_ComboBox_Enum<AuthMode>),
			 Order = 50, GroupBox = "User authentication", TabPage = "General", Popup = "If <b>'No authentication'</b> is selected the SmtpServer user will handle all incoming e-mail." +
			 "<BR><BR>If <b>SMTP authentication</b> is used the 250-AUTH message will be used in SMTP transactions. " +
			 "<BR><BR>If <b>Ozeki E-mail header authentication</b> is selected, the x-ozeki-auth: user; pass e-mail header is expected.",
			Description = "Enable SMTP user authentication. This option is useful for protecting your SMTP service from unwanted incoming e-mail messages.")]
		public AuthMode SMTPAuthenticationMethod { get; set; }

		[DataMember]
		[OzA_Form("CanLog", Label = "", Type = typeof(OzGPC_CheckBox), Order = 1001, GroupBox = "Log level", TabPage = "Advanced", GroupBoxHidden = true, After = "Log communication at SMTP protocol layer.")]
		public override bool CanLogCommunication { get; set; }

		[DataMember]
		[OzA_Form("Attachments", Label = "", Type = typeof(OzGPC_TextBox), Order = 1004, GroupBoxHidden = true, GroupBox = "Attachments", TabPage = "Advanced", CSSStyle = "width: 335px", Description = "Please provide the directory where e-mail attachments should be saved.")]
		public string AttachmentsDir { get; set; }

		[DataMember]
		[OzA_Form("PhoneNumberLocation", Label = "To address", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_ComboBox_Enum<OzEnumEmailRecipientType>), GroupBoxHidden = true, Description = "Select the recipient address processing method", Order = 1005, GroupBox = "Recipient", TabPage = "Advanced")]
		public OzEnumEmailRecipientType EmailRecipeintType { get; set; }

		[DataMember]
		[OzA_Form(nameof(UseInternationalPhoneNumberPrefix), Label = "", LabelPosition = OzA.LabelPosition.Above, After = "Add + sign to phone number", Type = typeof(OzGPC_CheckBox), Order = 1006, GroupBox = "Recipient", TabPage = "Advanced")]
		public bool UseInternationalPhoneNumberPrefix { get; set; }

		[DataMember]
		[OzA_Form(nameof(UseMessageText), Label = "Use", Description = "When an e-mail is received it is converted into an Ozeki message, which can be forwarded to other connections, such as SMS. Please select which parts of the e-mail should be included in this message", Order = 1010, GroupBox = "Message text", TabPage = "Advanced")]
		public OzSendAsSMS UseMessageText { get; set; }

		[DataMember]
		[OzA_Form(nameof(IsLimitMessageLength), Label = "", LabelPosition = OzA.LabelPosition.Above, Description = "The message text length can be limited. This is usefull, because e-mails can be very long.", After = "Limit message length to", Order = 1011, GroupBox = "Message text", TabPage = "Advanced")]
		public bool IsLimitMessageLength { get; set; }

		[DataMember]
		[OzA_Form(nameof(LimitMessageLength), Label = "Maximum length", After = "characters", Order = 1012, GroupBoxHidden = true, GroupBox = "Message text", TabPage = "Advanced")]
		public int LimitMessageLength { get; set; }

		[DataMember]
		[OzA_Form(nameof(UseDateFilter), Label = "", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CheckBox), After = "Do not accept old e-mails", Description = "E-mail messages can stay in the network for prolonged period of time. Enable the following option to prevent Ozeki from accepting old e-mail messages.", Order = 1110, GroupBox = "Date filter", TabPage = "Advanced")]
		public bool UseDateFilter { get; set; }

		[DataMember]
		[OzA_Form(nameof(TooOldHours), Label = "Reject e-mails older then", Order = 1120, GroupBox = "Date filter", TabPage = "Advanced", GroupBoxHidden = true, After = "hours", Popup = "If an e-mail that is older then this period comes in, it will not be forwarded to the Ozeki message engine.")]
		public int TooOldHours
		{
			// The getter keeps the value within 1 to 1000 hours and writes any repair back to the
			// field. A stored 0 (also what an unset field holds) becomes 4, and so does 1500,
			// while 24 is returned unchanged. The setter stores any value, so the check happens
			// only on read.
			get
			{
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

			set { _toooldhours = value; }
		}

		[DataMember]
		[OzA_Form(nameof(SSLConnectionMethod), Label = "Method", Type = typeof(OzGPC_ComboBox_Enum<ConnectionSecurity>), Description = "Please select the SMTP connection security method", GroupBox = "SSL", TabPage = "Advanced")]
		public ConnectionSecurity SSLConnectionMethod { get; set; }
	}
}
