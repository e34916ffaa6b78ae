/*
 * Client-level Telnyx settings whose constructor hands a new OzConf_P_Telnyx to the base, so each
 * instance starts paired with Telnyx protocol settings.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
	[DataContract(Name = "OzConf_C_TelnyxRestClient", Namespace = "Ozeki")]
	[OzA_NiceTypeName("Telnyx client config") ]
    [OzA_FormHeader(DescriptionLabel = "Please enter the Telnyx client settings.")]
    class OzConf_C_TelnyxRestClient
        : OzConf_C_SMSClient_HttpRest
    {
        public OzConf_C_TelnyxRestClient()
            : base(new OzConf_P_Telnyx())
        {
        }
    }
}
