/*
 * Vonage SMS client that reuses the Nexmo client's behaviour. It swaps in the Vonage configuration
 * and registers itself with the Vonage HTTP request filter, so that callbacks posted to its local
 * URL reach it. Registration is keyed by the configured local URL. Unregistering removes the
 * client from every URL it was listed under.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Vonage client", ShortName = "Vonage")]
    [OzA_Description("Vonage client allows you to send and receive SMS messages in practically every country using the Vonage SMS API.",
        DescriptionTitle = "IP SMS connections, service provider specific (SMS)",
        Order = 110000)]
    [OzA_Icon("TypeIcon_Vonage.svg")]
    [OzA_FormHeader(
        DescriptionLabel = "Please enter your API credentials of your Vonage account to start sending messages.")]
    [DataContract(Name = "OzC_VonageClient", Namespace = "Ozeki")]
    public class OzC_VonageClient : OzC_NexmoClient
    {
        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_C_Vonage();
        }

        protected override void RegisterClientInRequestFilter()
        {
            // The local URL becomes the filter's dictionary key. Incoming request paths are later
            // matched against it by suffix.
            string url = ClientConfig.LocalURL;
            OzHttpRequestFilter_Vonage.Instance.RegisterClient(url, this);
        }

        protected override void UnregisterClientInRequestFilter()
        {
             OzHttpRequestFilter_Vonage.Instance.UnregisterClient(this);
        }
    }
}
