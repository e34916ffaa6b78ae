/*
 * Client-level settings for MTN MADAPI; each instance passes its own new OzConf_P_MtnMadapi to the
 * base constructor.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("MTN MADAPI client config")]
	[OzA_FormHeader(DescriptionLabel = "Please enter the MTN MADAPI client settings.")]
	[DataContract(Name = "OzConf_C_MtnMadapiRestClient", Namespace = nameof(Ozeki))]
	internal class OzConf_C_MtnMadapiRestClient : OzConf_C_SMSClient_HttpRest
	{
		public OzConf_C_MtnMadapiRestClient() : base(new OzConf_P_MtnMadapi()) { }
	}
}
