/*
 * Client-level settings for ClickSend; the constructor gives the base a new OzConf_P_ClickSend, so
 * each instance owns separate protocol settings.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("ClickSend client config")]
	[OzA_FormHeader(DescriptionLabel = "Please enter the ClickSend client settings.")]
	[DataContract(Name = "OzConf_C_ClickSendRestClient", Namespace = nameof(Ozeki))]
	internal class OzConf_C_ClickSendRestClient : OzConf_C_SMSClient_HttpRest
	{
		public OzConf_C_ClickSendRestClient() : base(new OzConf_P_ClickSend()) { }
	}
}
