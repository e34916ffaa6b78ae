/*
 * Connects a Twilio SMS client by building a new protocol stack on every connect.
 * CreateDefaultConfig installs an OzConf_C_TwilioRestClient. PerformConnect2 then builds a stack
 * with one OzP_Twilio layer fed with that config's HttpRestSMSConfig, copies ID and LogSource onto
 * it, subscribes events, and only then calls Connect.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzC_TwilioRestClient", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Twilio client", ShortName = "Twilio client")]
    [OzA_FormHeader(DescriptionLabel = "Please enter your API credentials of your Twilio account to start sending messages.")]
    [OzA_Description(DescriptionTitle = "IP SMS connections, service provider specific (SMS)", Order = 110000, Description = "The Twilio client allows you to send outgoing SMS messages from your Twilio phone number to mobile phones using Twilio's REST API.")]
    [OzA_Icon("TypeIcon_Twilio.svg")]
    class OzC_TwilioRestClient
        : OzC_SMSClientProviderRest
	{
        /// <summary>
        /// This is a cast, not "as": if Config holds any other type, reading this throws
        /// InvalidCastException instead of returning null.
        /// </summary>
        public OzConf_C_TwilioRestClient Conf_C_TwilioRestClient => (OzConf_C_TwilioRestClient)Config;

        protected override void CreateDefaultConfig()
        {
            var conf = new OzConf_C_TwilioRestClient();             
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

            ProtocolStack.Push(typeof(OzP_Twilio), Conf_C_TwilioRestClient.HttpRestSMSConfig);
            ProtocolStack.ID = ID;
            ProtocolStack.LogSource = LogSource;

            this.subscribeEvents();
        }
    }
}
