/*
 * Exposes a webhook configuration as a component that can be attached only to an OzC_HttpUser
 * owner, and creates the configuration on first read if none was set.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzPowerApiWebhook", Namespace = "Ozeki")]
    [OzA_Icon("OzC_Net_TypeIcon.svg")]
    [OzA_NiceTypeName("Webhook")]
    [OzA_Description("Dispatches real-time HTTP webhook notifications for incoming messages and delivery status updates.")]
    public class OzPowerApiWebhook : OzPowerOfC
    {
        private OzConf_ApiWebhook _conf_ApiWebhook;
        [DataMember]
        [OzA_Form("ApiWebhook")]
        public OzConf_ApiWebhook Conf_ApiWebhook
        {
            get
            {
                // Created on first read, so callers always get an object, even when the field is
                // null after deserialization or after null was set.
                return _conf_ApiWebhook ?? (_conf_ApiWebhook = new OzConf_ApiWebhook());
            }
            set
            {
                _conf_ApiWebhook = value;
            }
        }


        public override bool OwnerAllowed(OzManagedItem owner)
        {
            // Any owner type other than OzC_HttpUser, including null, is rejected.
            return owner is OzC_HttpUser;
        }
        public OzPowerApiWebhook() { }
    }
}
