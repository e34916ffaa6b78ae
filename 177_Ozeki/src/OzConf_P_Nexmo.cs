/*
 * Holds the API key and secret for the Nexmo HTTP interface; both are required non-empty by their
 * validators, and the secret is shown in a password box. The named constructor passes its name to
 * the base config, and OzP_Nexmo includes that name in its layer name.
 */
using System;
using Ozeki.Common;
using Ozeki.Libs;
using Ozeki.Network;
using Ozeki.VoIP;

namespace Ozeki
{
	[global::System.Runtime.Serialization.DataContract(Name = "OzConf_P_Nexmo", Namespace = "Ozeki")]
	public class OzConf_P_Nexmo : OzConf_P
	{
		[global::System.Runtime.Serialization.DataMember(IsRequired = false, EmitDefaultValue = true)]
		[OzA_Validator(typeof(OzValidator_NotEmpty))]
		[OzA_Form("ApiKey", Label = "API key", Type = typeof(OzGPC_TextBox), TabPage = "General", GroupBox = "Credentials", Description = "Please provide your Nexmo API credentials.")]
		public virtual string ApiKey { get; set; }

		[global::System.Runtime.Serialization.DataMember(IsRequired = false, EmitDefaultValue = true)]
		[OzA_Validator(typeof(OzValidator_NotEmpty))]
		[OzA_Form("Secret", Label = "Secret", Type = typeof(OzGPC_PasswordBoxSimple), TabPage = "General", GroupBox = "Credentials")]
		public string Secret { get; set; }

		public OzConf_P_Nexmo()
			: base()
		{
		}

		public OzConf_P_Nexmo(string name)
			: base(name)
		{
		}
	}
}
