/*
 * Adds a password and an RSA key pair to the personal details. The keys are kept in two forms, as
 * live keys and as PEM text locked with the password, and each form is built lazily from the
 * other.
 */
using System;
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
	[DataContract(Name = "OzPersonalDetailsWithPassword", Namespace = "Ozeki")]
	[OzA_FormHeader(DescriptionLabel="", DescriptionTitle="")]
	public class OzPersonalDetailsWithPassword : OzPersonalDetails
	{
		private string _password;
		private OzRSAKeys _RSAKeys;
		private string _RSAKeysAsPEM;

		[DataMember]
		[OzA_Form("Password", Type = typeof(OzGPC_PasswordEditor), GroupBox = "Login and security", TabPage = "General", LabelPosition = OzA.LabelPosition.Above, CSSStyle = "width: 100%; font-size:21px", Order = 3, Label = "Password")]
		public string Password { get { return _password; } set { _RSAKeys = RSAKeys; _password = value; _RSAKeysAsPEM = null; } }

		public OzRSAKeys RSAKeys
		{
			get
			{
				if (_RSAKeys != null)
					return _RSAKeys;
				if (string.IsNullOrEmpty(_RSAKeysAsPEM))
					return null;
				_RSAKeys = OzRSAKeys.CreateFromPEM(_RSAKeysAsPEM, this.Password);
				return _RSAKeys;
			}
			set
			{
				_RSAKeys = value;
			}
		}

		[DataMember]
		public string RSAKeysAsPEM
		{
			get
			{
				if (!string.IsNullOrEmpty(_RSAKeysAsPEM))
					return _RSAKeysAsPEM;
				// Exports only when no PEM is cached, and the result stays cached until Password
				// changes.
				if (RSAKeys == null)
					return null;
				_RSAKeysAsPEM = RSAKeys.ExportPrivateKeyAsPEM(this.Password);
				return _RSAKeysAsPEM;
			}
			set
			{
				_RSAKeysAsPEM = value;
			}
		}
	}
}
