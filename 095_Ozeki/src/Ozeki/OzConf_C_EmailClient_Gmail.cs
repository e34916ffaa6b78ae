/*
 * Configures an SMTP e-mail client for a Gmail account. CreateDefaultValuesOfConnectionConfig
 * fills in host, port, security and authentication, then hands over to the base defaults. The
 * sender address cannot be set on its own: FromEmail and GetFromEmail both return Username, and
 * FromEmailOverride is fixed. Host, Port, Security, Authentication and Username keep their values
 * in the public fields declared below, and each setter raises CallOnPropertyChanged with the
 * property's name. FromName is redeclared with new only to carry its own form attributes, while
 * the value is still stored by the base class.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// Gmail configurator.
	/// </summary>
	[OzA_FormHeader(DescriptionLabel = "Please enter the outgoing Gmail settings.")]
	[DataContract(Name = "OzConf_C_EmailClient_Gmail", Namespace = "Ozeki")]
	public class OzConf_C_EmailClient_Gmail : OzConf_C_EmailClient_SMTPTest
	{
		public string _host;
		public OzPort _port;
		public OzConf_C_EmailClient_SMTP.SecurityType _security;
		public OzConf_C_EmailClient_SMTP.AuthenticationType _authentication;
		public string _username;

		#region Class-attributes.

		/// <summary>
		/// Sender name.
		/// </summary>
		[OzA_Form("FromName", Label = "From name", Type = typeof(OzGPC_TextBox),
			GroupBox = "From", GroupBoxHidden = true, TabPage = "Advanced", Order = -10,
			Description = "Please provide the default sender address.")]
		public new string FromName
		{
			get
			{
				return base.FromName;
			}
			set
			{
				base.FromName = value;
			}
		}

		/// <summary>
		/// Sender e-mail address.
		/// </summary>
		public override OzEmailAddress FromEmail
		{
			get
			{
				// Username is a string, so returning it here relies on a conversion from string to
				// OzEmailAddress. The sender address therefore follows whatever account name is
				// entered.
				return Username;
			}
		}

		/// <summary>
		/// Always override the e-mail address.
		/// </summary>
		public override bool FromEmailOverride
		{
			get
			{
				// This property has no setter, so the value is always false whatever is configured
				// elsewhere.
				return false;
			}
		}

		public override string GetFromEmail()
		{
			return this.Username;
		}

		/// <summary>
		/// Host of the smart host.
		/// </summary>
		[DataMember]
		public override string Host
		{
			get
			{
				return _host;
			}
			set
			{
				_host = value;
				CallOnPropertyChanged("Host");
			}
		}

		/// <summary>
		/// Port of the smart host.
		/// </summary>
		[DataMember]
		public override OzPort Port
		{
			get
			{
				return _port;
			}
			set
			{
				_port = value;
				CallOnPropertyChanged("Port");
			}
		}

		/// <summary>
		/// SMTP security.
		/// </summary>
		[DataMember]
		public override OzConf_C_EmailClient_SMTP.SecurityType Security
		{
			get
			{
				return _security;
			}
			set
			{
				_security = value;
				CallOnPropertyChanged("Security");
			}
		}

		/// <summary>
		/// SMTP authentication.
		/// </summary>
		[DataMember]
		public override OzConf_C_EmailClient_SMTP.AuthenticationType Authentication
		{
			get
			{
				return _authentication;
			}
			set
			{
				_authentication = value;
				CallOnPropertyChanged("Authentication");
			}
		}

		/// <summary>
		/// Username for SMTP authentication.
		/// </summary>
		[DataMember]
		[OzA_Validator(typeof(OzValidatorNotEmpty))]
		[OzA_Form("Username", Label = "Username", Type = typeof(OzGPC_TextBox),
			InitParameters = new object[] { "", "", "username@gmail.com" },
			GroupBox = "Gmail account", TabPage = "General")]
		public override string Username
		{
			get
			{
				return _username;
			}
			set
			{
				_username = value;
				CallOnPropertyChanged("Username");
			}
		}

		/// <summary>
		/// Password for SMTP authentication.
		/// </summary>
		[DataMember]
		[OzA_Validator(typeof(OzValidatorNotEmpty))]
		[OzA_Form("Password", Label = "Password", InitParameters = new object[] { "password" },
			GroupBox = "Gmail account", TabPage = "General", CSSStyle = "100%")]
		public override OzPassword Password
		{
			// Unlike the other settings in this class, assigning Password raises no
			// property-change notification.
			get;
			set;
		}

		/// <summary>
		/// Test button.
		/// </summary>
		[OzA_Form("EmailTestButton", Label = "",
			Type = typeof(OzGPC_EmailTestButton),
			GroupBox = "Gmail account", TabPage = "General")]
		public override OzConf_C_EmailClient_SMTP EmailTestButton
		{
			get
			{
				// Returns this object itself, so the test button control gets the whole
				// configuration, including host, port and credentials.
				return this;
			}
		}

		#endregion



		/// <summary>
		/// The Gmail values are assigned before the base defaults run, and each assignment raises
		/// its own change notification.
		/// </summary>
		public override void CreateDefaultValuesOfConnectionConfig<T>(OzC owner)
		{
			Host = "smtp.gmail.com";
			// The int 587 becomes an OzPort through a conversion from int.
			Port = 587;
			Security = OzConf_C_EmailClient_SMTP.SecurityType.Ssl;
			Authentication = OzConf_C_EmailClient_SMTP.AuthenticationType.WithPassword;
			base.CreateDefaultValuesOfConnectionConfig<T>(owner);
		}


	}
}
