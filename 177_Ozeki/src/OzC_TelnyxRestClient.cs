/*
 * Connects a Telnyx SMS client by building a new protocol stack on every connect.
 * CreateDefaultConfig installs an OzConf_C_TelnyxRestClient. PerformConnect2 then builds a stack
 * with one OzP_Telnyx layer fed with that config's HttpRestSMSConfig, copies ID and LogSource onto
 * it, subscribes events, and only then calls Connect.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzC_TelnyxRestClient", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Telnyx client", ShortName = "Telnyx client")]
    [OzA_FormHeader(DescriptionLabel = "Please enter your API key of your Telnyx account to start sending messages.")]
    [OzA_Description(DescriptionTitle = "IP SMS connections, service provider specific (SMS)", Order = 110000, Description = "Telnyx client allows you to send SMS messages using the Telnyx v2 API.")]
    [OzA_Icon("TypeIcon_Telnyx.svg")]
    class OzC_TelnyxRestClient
        : OzC_SMSClientProviderRest
    {
        /// <summary>
        /// This is a cast, not "as": if Config holds any other type, reading this throws
        /// InvalidCastException instead of returning null.
        /// </summary>
        public OzConf_C_TelnyxRestClient Conf_C_TelnyxRestClient => (OzConf_C_TelnyxRestClient)Config;

        protected override void CreateDefaultConfig()
        {
            var conf = new OzConf_C_TelnyxRestClient();
            conf.TelephoneNumber = "+0000000";
            Config = conf;
        }

        protected override void PerformConnect2()
        {
            createProtocolStack();
            ProtocolStack.Connect();
        }

        void createProtocolStack()
        {
            ProtocolStack = new OzProtocolStack();

            ProtocolStack.Push(typeof(OzP_Telnyx), Conf_C_TelnyxRestClient.HttpRestSMSConfig);
            ProtocolStack.ID = ID;
            ProtocolStack.LogSource = LogSource;

            this.subscribeEvents();
        }
    }
}
