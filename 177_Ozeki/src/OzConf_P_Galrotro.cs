/*
 * Holds the per-connection provider settings: the credentials, the API address and the
 * communication logging switch. Validator attributes make Username, Password and ApiUrl required
 * non-empty fields. RequestDeliveryReport is a plain field without DataMember, so it is not part
 * of the serialized settings; the client sets it at each connect.
 */
using Ozeki.Network;

namespace Ozeki
{
	[global::System.Runtime.Serialization.DataContract(Name = "OzConf_P_Galrotro", Namespace = "Ozeki")]
	class OzConf_P_Galrotro : OzConf_P
	{
		/// <summary>
		/// Overrides the base property only to attach the form attribute that shows it as a
		/// checkbox on the Advanced tab.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember(IsRequired = false, EmitDefaultValue = true)]
		[OzA_Form("CanLogCommunication", Label = "", LabelPosition = OzA.LabelPosition.After,
			Order = 1001,
			After = "Log communication at HTTP protocol layer",
			TabPage = "Advanced", GroupBox = "Log level", GroupBoxHidden = true)]
		public override bool CanLogCommunication
		{
			get;
			set;
		}

		public bool RequestDeliveryReport;

		[global::System.Runtime.Serialization.DataMember(IsRequired = false, EmitDefaultValue = true)]
		[OzA_Validator(typeof(OzValidator_NotEmpty))]
		[OzA_Form("Username", Label = "Username", Description="Please enter the username and password provided by Galrotro.",
			TabPage = "General", GroupBox = "Credentials")]
		public string Username { get; set; }

		[global::System.Runtime.Serialization.DataMember(IsRequired = false, EmitDefaultValue = true)]
		[OzA_Validator(typeof(OzValidator_NotEmpty))]
		[OzA_Form("Password", Label = "Password", Type = typeof(OzGPC_PasswordBoxSimple),
			TabPage = "General", GroupBox = "Credentials")]
		public string Password { get; set; }

		[global::System.Runtime.Serialization.DataMember(IsRequired = false, EmitDefaultValue = true)]
		[OzA_Validator(typeof(OzValidator_NotEmpty))]
		[OzA_Form("ApiUrl", Label = "API URL", LabelPosition = OzA.LabelPosition.After,
			Description = "Please enter the API URL provided by Galrotro.",
			Type = typeof(OzGPC_TextArea), InitParameters = new object[] {"", "", "", 2, 35}, CSSStyle = "width:100%;", TabPage = "General",
			GroupBox = "API URL")]
		public string ApiUrl { get; set; }

		/// <summary>
		/// New instances log communication by default and start with the provider's standard API
		/// address filled in.
		/// </summary>
		public OzConf_P_Galrotro()
		{
			this.CanLogCommunication = true;
			this.ApiUrl = "https://smsgw.galrotro.hu/sms";
		}
	}
}
