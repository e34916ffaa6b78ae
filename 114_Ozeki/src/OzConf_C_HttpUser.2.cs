/*
 * Holds the settings for an HTTP user connection: webhook timeout, retry and concurrency limits,
 * plus proxy and HTTPS client settings. The class is serialized as a data contract, and its
 * attributes drive validation and where each field appears on the settings form.
 * ToHttpClientConfig packs the proxy and HTTPS parts into the config type that an HTTP client
 * takes.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
	[DataContract(Name = "OzConf_C_HttpUser", Namespace = "Ozeki")]
	public class OzConf_C_HttpUser : OzConf_C
	{
		[DataMember]
		[OzA_Validator(typeof(OzValidator_IntNonNegative))]
		[OzA_Form(nameof(WebhookTimeout), Label = "Webhook timeout", After = "sec",
			Description = "Timeout for webhook requests.",
			TabPage = "Advanced", GroupBox = "Webhook callbacks", GroupBoxHidden = true)]
		public int WebhookTimeout { get; set; }

		[DataMember]
		[OzA_Validator(typeof(OzValidator_IntNonNegative))]
		[OzA_Form(nameof(WebhookMaxRetries), Label = "Maximum retries",
			Description = "Number of retry attempts if a webhook callback fails.",
			TabPage = "Advanced", GroupBox = "Webhook callbacks")]
		public int WebhookMaxRetries { get; set; }

		/// <summary>
		/// With the default of 60 and the formula in the description, retries 0, 1 and 2 wait 60,
		/// 120 and 300 seconds.
		/// </summary>
		[DataMember]
		[OzA_Validator(typeof(OzValidator_IntNonNegative))]
		[OzA_Form(nameof(WebhookRetryBaseDelaySeconds), Label = "Retry base delay", After = "sec",
			Description = "Base delay unit in seconds for the retry formula: base + (base * retry^2), where retry is 0-indexed.",
			TabPage = "Advanced", GroupBox = "Webhook callbacks")]
		public int WebhookRetryBaseDelaySeconds { get; set; }

		[DataMember]
		[OzA_Validator(typeof(OzValidator_IntNonNegative))]
		[OzA_Form(nameof(WebhookMaxConcurrentRequests), Label = "Max concurrent requests",
			Description = "Maximum number of concurrent outgoing HTTP webhook delivery requests. Delivery to a single destination is always sequential.",
			TabPage = "Advanced", GroupBox = "Webhook callbacks")]
		public int WebhookMaxConcurrentRequests { get; set; }

		[DataMember][OzA_Form(nameof(Proxy))] public OzConf_Proxy Proxy { get; set; }
		[DataMember][OzA_Form(nameof(HttpsClient))] public OzConf_HttpsClient HttpsClient { get; set; }

		/// <summary>
		/// New objects start with a 10-second timeout, 20 retries, a 60-second base delay and one
		/// concurrent request. DataContractSerializer does not run constructors, so these defaults
		/// do not fill in fields missing from deserialized data.
		/// </summary>
		public OzConf_C_HttpUser()
			: base()
		{
			Proxy = new OzConf_Proxy();
			HttpsClient = new OzConf_HttpsClient();
			WebhookTimeout = 10;
			WebhookMaxRetries = 20;
			WebhookRetryBaseDelaySeconds = 60;
			WebhookMaxConcurrentRequests = 1;
		}

		/// <summary>
		/// Only Proxy and HttpsClient are carried over; the webhook settings are not part of the
		/// client config.
		/// </summary>
		public OzConf_HttpClient ToHttpClientConfig()
		{
			return new OzConf_HttpClient
			{
				Proxy = this.Proxy,
				HttpsClient = this.HttpsClient
			};
		}
	}
}
