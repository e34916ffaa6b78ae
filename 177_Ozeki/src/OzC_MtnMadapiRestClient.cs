/*
 * Connects the gateway to the MTN MADAPI SMS service through the generic REST SMS client. Its
 * config is an OzConf_C_MtnMadapiRestClient, whose HttpRestSMSConfig feeds a single OzP_MtnMadapi
 * layer. On connect it builds a new stack, makes itself the layer's Owner, copies ID and log
 * source, subscribes to events and connects.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("MTN MADAPI client", ShortName = "MTN MADAPI client")]
    [OzA_Icon("MTN_Madapi.svg")]
    [DataContract( Name = "OzC_MtnMadapiRestClient", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Please enter an approved app credentials of your MTN account to start sending messages.")]
    [OzA_Description(
        Description = "The MTN MADAPI client allows you to create outgoing SMS requests using MTN SMS V2 API. " +
                      "Specifications: https://developers.mtn.com/products/mtn-sms-interface",
        DescriptionTitle = "IP SMS connections, service provider specific (SMS)",
        Order = 110000)]
    class OzC_MtnMadapiRestClient : OzC_SMSClientProviderRest
    {
        /// <summary>
        /// This is a direct cast, so it throws InvalidCastException if Config holds any other type.
        /// </summary>
        public OzConf_C_MtnMadapiRestClient Conf_C_MtnMadapiRestClient => (OzConf_C_MtnMadapiRestClient)Config;

        protected override void CreateDefaultConfig()
        {
            OzConf_C_MtnMadapiRestClient conf = new OzConf_C_MtnMadapiRestClient();
            // New configs get this fixed TelephoneNumber before being assigned to Config.
            conf.TelephoneNumber             = "+0000000";
            Config                           = conf;
        }

        protected override void PerformConnect2()
        {
            createProtocolStack();
            ProtocolStack.Connect();
        }

        private void createProtocolStack()
        {
            ProtocolStack = new OzProtocolStack();
            // Owner must be this client, because OzP_MtnMadapi casts Owner back to
            // OzC_MtnMadapiRestClient when it stores a refreshed access token.
            ProtocolStack.Push(typeof(OzP_MtnMadapi), Conf_C_MtnMadapiRestClient.HttpRestSMSConfig).Owner = this;
            ProtocolStack.ID                                                                               = ID;
            ProtocolStack.LogSource                                                                        = LogSource;

            subscribeEvents();
        }
    }
}
