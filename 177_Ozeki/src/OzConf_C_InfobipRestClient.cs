/*
 * Client-level settings for Infobip; the constructor hands the base a freshly created
 * OzConf_P_Infobip, so no two configs share protocol settings.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("Infobip client config")]
	[OzA_FormHeader(DescriptionLabel = "Please enter the Infobip client settings.")]
	[DataContract(Name = "OzConf_C_InfobipRestClient", Namespace = nameof(Ozeki))]
	internal class OzConf_C_InfobipRestClient : OzConf_C_SMSClient_HttpRest
	{
		public OzConf_C_InfobipRestClient() : base(new OzConf_P_Infobip()) { }
	}
}
