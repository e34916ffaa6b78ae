/*
 * Holds one HTTP API user's settings: the server mode, webhook callback timing, retries and
 * concurrency, limits for uploaded media, rules for which data directory paths may be downloaded,
 * and proxy and HTTPS client options. The constructor sets defaults for new configurations, and
 * ApplyMediaDefaults repairs zero, negative or missing media values after DataContract
 * deserialization. The GetEffective methods apply the same fallbacks again when they read the
 * limits. GetAllowedRelativePaths turns the free-text path list into clean entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ozeki
{
	[DataContract(Name="OzConf_C_HttpUser", Namespace="Ozeki")]
	public class OzConf_C_HttpUser : OzConf_C
	{
		public const int DefaultMaxUploadedFileSizeMB = 5;
		public const int DefaultMaxTotalStorageSizeMB = 500;
		public static readonly TimeSpan DefaultMaxFileValidityTime = TimeSpan.FromDays(7);

		/// <summary>
		/// Characters that split AllowedRelativePaths into entries; a list typed one entry per line
		/// in the text area splits on CR and LF.
		/// </summary>
		private static readonly char[] AllowedPathSeparators = { '\r', '\n', ',', ';' };

		#region Http server mode
		[DataMember]
		[OzA_Form("HttpServerMode", Label = "HTTP server mode", LabelPosition = OzA.LabelPosition.Above,
			Description = "Choose whether to run a standalone web server for HTTP API requests or register the endpoint as a filter on the main GUI web server.",
			Popup = "<b>GUI web server (filter)</b>: Registers the HTTP API as a filter on the SMS Gateway GUI web server, reusing its existing host, port, and SSL settings." +
			        "<br><br>" +
			        "<b>Dedicated HTTP service</b>: Creates and uses a shared single HTTP API service that provides a standalone web server for HTTP API requests.",
			TabPage = "Advanced",
			GroupBox = "HTTP server"
			,GroupBoxHidden = true
		)]
		public OzHttpServerMode HttpServerMode { get; set; }
		#endregion HttpServerMode

		#region WebhookTimeoutInSeconds
		[DataMember]
		[OzA_Validator(typeof (OzValidator_IntNonNegative))]
		[OzA_Form("WebhookTimeout", Label = "Webhook timeout", After = "sec",
			Description = "Timeout for webhook requests.",
			TabPage = "Advanced",
			GroupBox = "Webhook callbacks"
			,GroupBoxHidden = true
		)]
		public int WebhookTimeout { get; set; }
		#endregion WebhookTimeoutInSeconds

		#region WebhookMaxRetries
		[DataMember]
		[OzA_Validator(typeof (OzValidator_IntNonNegative))]
		[OzA_Form("WebhookMaxRetries", Label = "Maximum retries",
			Description = "Number of retry attempts if a webhook callback fails.",
			TabPage = "Advanced",
			GroupBox = "Webhook callbacks"
		)]
		public int WebhookMaxRetries { get; set; }
		#endregion WebhookMaxRetries

		#region WebhookRetryBaseDelaySeconds
		/// <summary>
		/// With the default of 60 and the formula given in the description, retries 0, 1 and 2 wait
		/// 60, 120 and 300 seconds.
		/// </summary>
		[DataMember]
		[OzA_Validator(typeof (OzValidator_IntNonNegative))]
		[OzA_Form("WebhookRetryBaseDelaySeconds", Label = "Retry base delay", After = "sec",
			Description = "Base delay unit in seconds for the retry formula: base + (base * retry^2), where retry is 0-indexed.",
			TabPage = "Advanced",
			GroupBox = "Webhook callbacks"
		)]
		public int WebhookRetryBaseDelaySeconds { get; set; }
		#endregion WebhookRetryBaseDelaySeconds

		#region WebhookMaxConcurrentRequests
		/// <summary>
		/// The constructor default of 1 means that webhook deliveries run one at a time.
		/// </summary>
		[DataMember]
		[OzA_Validator(typeof (OzValidator_IntNonNegative))]
		[OzA_Form("WebhookMaxConcurrentRequests", Label = "Max concurrent requests",
			Description = "Maximum number of concurrent outgoing HTTP webhook delivery requests. Delivery to a single destination is always sequential.",
			TabPage = "Advanced",
			GroupBox = "Webhook callbacks"
		)]
		public int WebhookMaxConcurrentRequests { get; set; }
		#endregion WebhookMaxConcurrentRequests

		#region MaxUploadedFileSizeMB
		/// <summary>
		/// Zero passes the non-negative validator but is treated as unset: both deserialization and
		/// GetEffectiveMaxUploadedFileSizeBytes fall back to DefaultMaxUploadedFileSizeMB.
		/// </summary>
		[DataMember]
		[OzA_Validator(typeof (OzValidator_IntNonNegative))]
		[OzA_Form("MaxUploadedFileSizeMB", Label = "Max uploaded file size", After = "MB",
			Description = "Maximum allowed size in megabytes for a single uploaded media file.",
			TabPage = "Advanced",
			GroupBox = "Media storage"
			,GroupBoxHidden = true
		)]
		public int MaxUploadedFileSizeMB { get; set; }
		#endregion MaxUploadedFileSizeMB

		#region MaxTotalStorageSizeMB
		[DataMember]
		[OzA_Validator(typeof (OzValidator_IntNonNegative))]
		[OzA_Form("MaxTotalStorageSizeMB", Label = "Max total storage size", After = "MB",
			Description = "Maximum total storage quota in megabytes for all active files in this user's uploaded media folder.",
			TabPage = "Advanced",
			GroupBox = "Media storage"
		)]
		public int MaxTotalStorageSizeMB { get; set; }
		#endregion MaxTotalStorageSizeMB

		#region MaxFileValidityTime
		[DataMember]
		[OzA_Form("MaxFileValidityTime", Label = "Max file validity time",
			Description = "Retention period after which uploaded media files expire and are purged.",
			TabPage = "Advanced",
			GroupBox = "Media storage"
		)]
		public TimeSpan MaxFileValidityTime { get; set; }
		#endregion MaxFileValidityTime

		#region AllowFullDataDirAccess
		/// <summary>
		/// Defaults to false in the constructor, and a value missing from deserialized data also
		/// reads as false.
		/// </summary>
		[DataMember]
		[OzA_Form("AllowFullDataDirAccess", Label = "", LabelPosition = OzA.LabelPosition.Above, After = "<b>Allow full data directory access</b>",
			Description = "When enabled, this user can download files from anywhere in the gateway's data directory, including incoming attachments. When disabled, downloads are restricted to this user's own uploaded media and any configured allowed relative paths.",
			TabPage = "Advanced",
			GroupBox = "Media storage"
		)]
		public bool AllowFullDataDirAccess { get; set; }
		#endregion AllowFullDataDirAccess

		#region AllowedRelativePaths
		[DataMember]
		[OzA_Form("AllowedRelativePaths", Type = typeof(OzGPC_TextArea_3Lines), Label = "Allowed relative paths", LabelPosition = OzA.LabelPosition.Above,
			Description = "Optional list of directory paths relative to the gateway's data directory that this user may access when full data directory access is disabled.",
			Popup = "Separate multiple paths with newlines, commas, or semicolons.",
			TabPage = "Advanced",
			GroupBox = "Media storage"
		)]
		public string AllowedRelativePaths { get; set; }
		#endregion AllowedRelativePaths

		#region HttpsClient / Proxy
		[DataMember]
		[OzA_Form("Proxy")]
		public OzConf_Proxy Proxy { get; set; }
		[DataMember]
		[OzA_Form("HttpsClient")]
		public OzConf_HttpsClient HttpsClient { get; set; }
		#endregion

		/// <summary>
		/// Defaults for a new configuration; DataContract deserialization does not run this
		/// constructor, so ApplyMediaDefaults repeats the media defaults.
		/// </summary>
		public OzConf_C_HttpUser()
		{
			HttpServerMode = OzHttpServerMode.GuiWebServer;
			Proxy = new OzConf_Proxy();
			HttpsClient = new OzConf_HttpsClient();
			WebhookTimeout = 10;
			WebhookMaxRetries = 20;
			WebhookRetryBaseDelaySeconds = 60;
			WebhookMaxConcurrentRequests = 1;
			MaxUploadedFileSizeMB = DefaultMaxUploadedFileSizeMB;
			MaxTotalStorageSizeMB = DefaultMaxTotalStorageSizeMB;
			MaxFileValidityTime = DefaultMaxFileValidityTime;
			AllowFullDataDirAccess = false;
			AllowedRelativePaths = string.Empty;
		}

		/// <summary>
		/// Runs after deserialization. It replaces zero or negative limits and a null path list,
		/// for example from data lacking these members, which leaves them at 0, TimeSpan.Zero or
		/// null.
		/// </summary>
		[OnDeserialized]
		private void ApplyMediaDefaults(StreamingContext c)
		{
			if (MaxUploadedFileSizeMB <= 0)
			{
				MaxUploadedFileSizeMB = DefaultMaxUploadedFileSizeMB;
			}

			if (MaxTotalStorageSizeMB <= 0)
			{
				MaxTotalStorageSizeMB = DefaultMaxTotalStorageSizeMB;
			}

			if (MaxFileValidityTime <= TimeSpan.Zero)
			{
				MaxFileValidityTime = DefaultMaxFileValidityTime;
			}

			if (AllowedRelativePaths == null)
			{
				AllowedRelativePaths = string.Empty;
			}
		}

		/// <summary>
		/// Splits on any separator, trims each piece and drops blanks, so "media\r\n in , out;"
		/// gives media, in and out. A null, empty or whitespace setting returns an empty array.
		/// </summary>
		public IReadOnlyList<string> GetAllowedRelativePaths()
		{
			if (string.IsNullOrWhiteSpace(AllowedRelativePaths))
			{
				return Array.Empty<string>();
			}

			// RemoveEmptyEntries drops empty pieces such as the one between CR and LF, but pieces
			// made only of spaces survive until the trim check below.
			var parts = AllowedRelativePaths.Split(AllowedPathSeparators, StringSplitOptions.RemoveEmptyEntries);
			var paths = new List<string>(parts.Length);

			foreach (var part in parts)
			{
				var trimmed = part.Trim();

				if (trimmed.Length > 0)
				{
					paths.Add(trimmed);
				}
			}

			return paths;
		}

		/// <summary>
		/// The 1024L factors make the multiplication long, so large MB values do not overflow int;
		/// the default of 5 MB gives 5,242,880 bytes.
		/// </summary>
		public long GetEffectiveMaxUploadedFileSizeBytes()
		{
			var megabytes = MaxUploadedFileSizeMB > 0 ? MaxUploadedFileSizeMB : DefaultMaxUploadedFileSizeMB;
			return megabytes * 1024L * 1024L;
		}

		public long GetEffectiveMaxTotalStorageBytes()
		{
			// Uses the same fallback as the upload limit; the default of 500 MB gives 524,288,000
			// bytes.
			var megabytes = MaxTotalStorageSizeMB > 0 ? MaxTotalStorageSizeMB : DefaultMaxTotalStorageSizeMB;
			return megabytes * 1024L * 1024L;
		}

		/// <summary>
		/// A zero or negative period falls back to DefaultMaxFileValidityTime, which is seven days.
		/// </summary>
		public TimeSpan GetEffectiveMaxFileValidityTime()
		{
			return MaxFileValidityTime > TimeSpan.Zero ? MaxFileValidityTime : DefaultMaxFileValidityTime;
		}

		/// <summary>
		/// Packs the proxy and HTTPS client settings into a client configuration for outgoing HTTP
		/// requests.
		/// </summary>
		public OzConf_HttpClient ToHttpClientConfig()
		{
			return new OzConf_HttpClient {Proxy = Proxy, HttpsClient = HttpsClient};
		}
	}
}
