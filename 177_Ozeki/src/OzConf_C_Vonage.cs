/*
 * Vonage client configuration built on the Nexmo one. It supplies Vonage protocol settings and
 * builds callback URLs under the /vonage/ path, ending in the connection name.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Vonage client config")]
    [DataContract(Name = "OzConf_C_Vonage", Namespace = "Ozeki")]
    class OzConf_C_Vonage : OzConf_C_Nexmo
    {
        public OzConf_C_Vonage()
            : base(new OzConf_P_Vonage())
        { }

        protected override string CreatePrivateURL()
        {
            // For a connection named sms1, this gives the GUI's browser remote URL followed by
            // /vonage/sms1.
            return OzWebserverGui.Instance.GetBrowserRemoteURL() + "/vonage/" + Name;
        }

        protected override string CreatePublicURLSample()
        {
            return "https://[publicIP]:[port]" + "/vonage/" + Name;
        }
    }
}
