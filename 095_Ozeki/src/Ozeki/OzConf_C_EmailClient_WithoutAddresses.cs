/*
 * Describes an SMTP client configuration with no sender or recipient settings. Every name and
 * address property returns an empty string, both override flags return true, and all of them are
 * hidden on the form. Only getters are overridden, so these values are constants rather than
 * stored state. The constructors pass the server settings straight to the SMTP base class.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// SMTP email client configuration.
	/// </summary>
	[OzA_FormHeader(DescriptionLabel = "Please enter the outgoing e-mail (SMTP) server settings.")]
	[DataContract(Name = "OzConf_C_EmailClient_WithoutAddresses", Namespace = "Ozeki")]
	public class OzConf_C_EmailClient_WithoutAddresses : Ozeki.OzConf_C_EmailClient_SMTP
	{
		[OzA_Form(Visibility = OzVisibility.Hidden)]
		public override string FromName
		{
			get
			{
				return "";
			}
		}

		[OzA_Form(Visibility = OzVisibility.Hidden)]
		public override OzEmailAddress FromEmail
		{
			get { return ""; }
		}

		[OzA_Form(Visibility = OzVisibility.Hidden)]
		public override bool FromEmailOverride
		{
			get { return true; }
		}

		[OzA_Form(Visibility = OzVisibility.Hidden)]
		public override string ToName
		{
			get { return "";  }
		}

		[OzA_Form(Visibility = OzVisibility.Hidden)]
		public override string ToEmail
		{
			get { return ""; }
		}

		[OzA_Form(Visibility = OzVisibility.Hidden)]
		public override bool ToEmailOverride
		{
			get
			{
				return true;
			}
		}

		public OzConf_C_EmailClient_WithoutAddresses()
			: base()
		{ }

		/// <summary>
		/// Username and password default to empty strings, so a server that needs no login can be
		/// set up with only host, port and the two enum values.
		/// </summary>
		public OzConf_C_EmailClient_WithoutAddresses(string host,
			int port,
			Ozeki.OzConf_C_EmailClient_SMTP.AuthenticationType authentication,
			Ozeki.OzConf_C_EmailClient_SMTP.SecurityType security,
			string username = "", string password = "")
			: base(host, port, authentication, security, username, password)
		{ }
	}
}
