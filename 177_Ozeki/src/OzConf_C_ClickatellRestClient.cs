using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// Client config that wraps a fresh Clickatell provider config.
	/// </summary>
	[DataContract(Name = "OzConf_C_ClickatellRestClient", Namespace = nameof(Ozeki))]
	[OzA_NiceTypeName("Clickatell client config")]
	[OzA_FormHeader(DescriptionLabel = "Please enter the Clickatell client settings.")]
	internal class OzConf_C_ClickatellRestClient : OzConf_C_SMSClient_HttpRest
	{
		public OzConf_C_ClickatellRestClient() : base(new OzConf_P_Clickatell()) { }
	}
}
