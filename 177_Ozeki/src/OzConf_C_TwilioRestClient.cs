/*
 * Client-level Twilio settings whose constructor hands a new OzConf_P_Twilio to the base, so each
 * instance starts paired with Twilio protocol settings.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
	[DataContract(Name = "OzConf_C_TwilioRestClient", Namespace = "Ozeki")]
	[OzA_NiceTypeName("Twilio client config") ]
    [OzA_FormHeader(DescriptionLabel = "Please enter the Twilio client settings.")]
	class OzConf_C_TwilioRestClient
		: OzConf_C_SMSClient_HttpRest
	{
        public OzConf_C_TwilioRestClient()
            : base(new OzConf_P_Twilio())
        {
        }
    }
}
