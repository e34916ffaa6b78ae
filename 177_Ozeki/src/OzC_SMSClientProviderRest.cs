using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Base of the service provider clients that send each message as an HTTP request through an
    /// OzP_HttpRestSMS layer (Clickatell, Twilio, Telnyx, Sinch, ClickSend, Infobip, MTN MADAPI).
    /// The provider pushes its own layer on its configuration (an OzConf_C_SMSClient_HttpRest) in
    /// PerformConnect2; the stack is dropped on disconnect, as the HTTP REST client does, so the
    /// next connect builds it on the current settings.
    /// </summary>
    [DataContract(Name = "OzC_SMSClientProviderRest", Namespace = "Ozeki")]
    public abstract class OzC_SMSClientProviderRest : OzC_SMSClientProvider
    {
        public OzConf_C_SMSClient_HttpRest Conf_C_SMSClient_HttpRest
        {
            get { return (OzConf_C_SMSClient_HttpRest)Config; }
        }

        public override OzConnectionMode ConnectionMode
        {
            get { return OzConnectionMode.Active; }
        }

        public override string ConfigDescription
        {
            get { return Conf_C_SMSClient_HttpRest.HttpRestSMSConfig.SmsServiceUrl; }
        }

        protected override void PerformDisconnect()
        {
            if (ProtocolStack == null)
                return;

            unsubscribeEvents();
            ProtocolStack.Disconnect();
            ProtocolStack.Dispose();
            ProtocolStack = null;
        }
    }
}
