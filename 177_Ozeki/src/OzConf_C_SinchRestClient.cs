/*
 * Sinch client config that hands a new OzConf_P_Sinch protocol config to the HTTP REST SMS client
 * config base.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Sinch client config")]
    [OzA_FormHeader(DescriptionLabel = "Please enter the Sinch client settings.")]
    [DataContract(Name = "OzConf_C_SinchRestClient", Namespace = "Ozeki")]
    internal class OzConf_C_SinchRestClient : OzConf_C_SMSClient_HttpRest
    {
        public OzConf_C_SinchRestClient()
            : base(new OzConf_P_Sinch())
        {
        }
    }
}
