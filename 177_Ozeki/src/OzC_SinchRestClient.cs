/*
 * Sinch SMS client over the HTTP REST base. On connect it builds a stack with a single Sinch
 * protocol layer, configured from the HttpRestSMSConfig of its own config, and connects it. No
 * segmentation layer and no inbound listener are set up here.
 */
using Ozeki.Base;
using Ozeki.Common;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Sinch client", ShortName = "Sinch client")]
    [OzA_Icon("TypeIcon_Sinch.svg")]
    [DataContract(Name = "OzC_SinchRestClient", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Please enter your API credentials of your Sinch account to start sending messages.")]
    [OzA_Description(DescriptionTitle = "IP SMS connections, service provider specific (SMS)",
        Description = "The Sinch client allows you to send text messages through a single connection using Sinch REST API.",
        Order = 110000)]
    internal class OzC_SinchRestClient : OzC_SMSClientProviderRest
    {
        public OzConf_C_SinchRestClient Conf_C_SinchRestClient
        {
            // A direct cast, so this throws InvalidCastException if Config is not an
            // OzConf_C_SinchRestClient, unlike the 'as' casts used elsewhere.
            get { return (OzConf_C_SinchRestClient)Config; }
        }

        protected override void CreateDefaultConfig()
        {
            OzConf_C_SinchRestClient conf = new OzConf_C_SinchRestClient();
            conf.TelephoneNumber = "+0000000";
            Config = conf;
        }

        protected override void PerformConnect2()
        {
            createProtocolStack();
            ProtocolStack.Connect();
        }

        private void createProtocolStack()
        {
            ProtocolStack = new OzProtocolStack();
            // The Sinch layer is pushed without a segmentation layer.
            ProtocolStack.Push(typeof(OzP_Sinch), Conf_C_SinchRestClient.HttpRestSMSConfig);
            ProtocolStack.ID = this.ID;
            ProtocolStack.LogSource = LogSource;
            subscribeEvents();
        }
    }
}
