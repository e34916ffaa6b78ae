/*
 * Implements the protocol layer that talks to the Nexmo SMS API. Outbound, PerformSendData takes
 * sender, recipient and plain text from an SMS PDU; SendData posts a form-encoded request with the
 * API credentials; and processResponse turns the JSON reply into a result plus a message ID or
 * error text. Inbound, ProcessRequest parses a callback body, either form data or a JSON delivery
 * report, into a parameter dictionary. ProcessRequestParams then turns it into a delivery report
 * PDU or an incoming SMS PDU, which is passed up with CallOnDataReceived. A list of raw bodies
 * already seen stops repeated callbacks from being handled twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Ozeki.Common;
using Ozeki.Libs;
using Ozeki.Media;
using Ozeki.Network;
using Ozeki.VoIP;

namespace Ozeki
{
	/// <summary>
	/// Implementation of Nexmo http API interface
	/// http://developer.nexmo.com/ref/index.html#messaging-overview
	/// </summary>
	[global::System.Runtime.Serialization.DataContract(Name = "OzP_Nexmo", Namespace = "Ozeki")]
	public class OzP_Nexmo : OzP
	{
		public const string NexmoURL = "https://rest.nexmo.com/sms/json";
		/// <summary>
		/// Raw callback bodies already handled, oldest first; capped at 1000 entries and cleared on
		/// disconnect.
		/// </summary>
		private List<string> _processedRequests;

		public OzP_Nexmo()
			: base("P:Nexmo")
		{
			this.init();
		}

		public OzP_Nexmo(OzConf_P acc)
			: base(acc, "P:Nexmo (" + acc.Name + ")")
		{
			this.init();
		}

		private void init()
		{
			_processedRequests = new List<string>();
		}

		/// <summary>
		/// Adds id only once, then trims from the front: when the 1001st distinct body is added,
		/// the oldest one is removed, so that body would be processed again if it arrived later.
		/// </summary>
		private void AddProcessedRequest(string id)
		{
			if (_processedRequests == null) return;

			lock (_processedRequests)
			{
				if (!_processedRequests.Contains(id))
				{
					_processedRequests.Add(id);
				}
				while (_processedRequests.Count > 1000)
				{
					_processedRequests.RemoveAt(0);
				}
			}
		}

		private bool IsRequestProcessed(string id)
		{
			if (_processedRequests == null) return false;
			lock (_processedRequests)
			{
				return _processedRequests.Contains(id);
			}
		}

		private void ClearProcessedMessages()
		{
			if (_processedRequests == null) return;
			lock (_processedRequests)
			{
				_processedRequests.Clear();
			}
		}

		/// <summary>
		/// Returns the Nexmo config
		/// </summary>
		private OzConf_P_Nexmo NexmoConfig
		{
			get { return this.Config as OzConf_P_Nexmo; }
		}
		protected override OzConnectionState PerformConnect()
		{
			return base.PerformConnect();
		}

		protected override void PerformDisconnect()
		{
			// Because the list is cleared here, a body repeated after a reconnect is processed
			// again.
			ClearProcessedMessages();
			base.PerformDisconnect();
		}

		/// <summary>
		/// Processes an inbound Nexmo request
		/// </summary>
		/// <param name="data">Request body</param>
		public void ProcessRequest(string data)
		{
			// Duplicates are detected on the whole raw body before decoding, so two bodies that
			// differ only in encoding or parameter order count as different requests.
			if (IsRequestProcessed(data)) return;
			AddProcessedRequest(data);

			if (Config.CanLogCommunication)
			{
				OzLogger.Log(LogSource, LogLevel.Information, "Received request from Nexmo: " + data);
			}

			var requestParams = new Dictionary<string, string>();

			var paramSeparator = '&';
			var keyValueSeparator = '=';

			// The decoded copy is used only to detect and parse the JSON delivery-report form.
			// Form data is split first and each piece is decoded afterwards, so an encoded & or =
			// inside a value does not break the split.
			var decodedData = OzHttpUtility.UrlDecode(data);
			if (decodedData.StartsWith("{") && decodedData.EndsWith("}"))
			{
				// This is delivery report from Nexmo
				paramSeparator = ',';
				keyValueSeparator = ':';
				// Quotes and braces are stripped and the rest is split on commas and colons, so
				// {"status":"delivered"} becomes status:delivered, giving key status and value
				// delivered.
				data = decodedData.Replace("\"", "").Replace("{", "").Replace("}", "");
			}
			foreach (var paramContent in data.Split(paramSeparator))
			{
				// Splits into at most two parts, so only the first separator divides key from
				// value: a=b=c gives key a and value b=c, and a timestamp value containing colons
				// stays whole.
				var keyValue = paramContent.Split(new[] { keyValueSeparator }, 2);
				if (paramSeparator == '&')
				{
					keyValue = keyValue.Select(s => OzHttpUtility.UrlDecode(s)).ToArray();
				}
				if (keyValue.Length == 0)
				{
					continue;
				}

				if (keyValue.Length == 1)
				{
					// A key without a value maps to an empty string; when a key repeats, the first
					// value wins.
					if (!requestParams.ContainsKey(keyValue[0]))
					{
						requestParams.Add(keyValue[0], string.Empty);
					}
				}
				else
				{
					if (!requestParams.ContainsKey(keyValue[0]))
					{
						requestParams.Add(keyValue[0], keyValue[1]);
					}
				}
			}
			ProcessRequestParams(requestParams);
		}

		private void ProcessRequestParams(Dictionary<string, string> requestParams)
		{
			string status;
			// Any body with a status parameter is treated as a delivery report, and only the value
			// delivered produces a PDU; other statuses are dropped without logging. Bodies without
			// status are treated as inbound messages.
			if (requestParams.TryGetValue("status", out status))
			{
				// delivery report from Nexmo
				if (status == "delivered")
				{
					caseOfDeliveryReport(requestParams);
				}
			}
			else
			{
				caseOfInboundMessage(requestParams);
			}
		}

		private void caseOfDeliveryReport(Dictionary<string, string> parameters)
		{
			string messageId;
			if (!parameters.TryGetValue("messageId", out messageId))
			{
				return;
			}

			// The report is stamped with the local receive time and always marked Delivered, since
			// only delivered reports reach this method; messageId is carried in TP_MR.
			var pdu = new OzPDU_SMS_MO_DELIVERY_REPORT();
			pdu.TP_DT.Value = OzDateTime.Now;
			pdu.TP_MR.StringValue = messageId;
			pdu.TP_ST.Value = OzDeliveryReport.DeliveryStatusType.Delivered;

			string originator;
			// In a report msisdn fills TP_RA and to fills TP_OA, while caseOfInboundMessage uses
			// msisdn as the originator.
			if (parameters.TryGetValue("msisdn", out originator))
			{
				pdu.TP_RA.Address = originator;
			}

			string recipient;
			if (parameters.TryGetValue("to", out recipient))
			{
				pdu.TP_OA.Address = recipient;
			}

			string timestamp;
			DateTime dateTime;
			// A missing or unparsable timestamp leaves TP_SCTS unset rather than dropping the
			// report.
			if (parameters.TryGetValue("message-timestamp", out timestamp) && DateTime.TryParse(timestamp, out dateTime))
			{
				pdu.TP_SCTS.Value = dateTime;
			}

			base.CallOnDataReceived(pdu);
		}

		private void caseOfInboundMessage(Dictionary<string, string> parameters)
		{
			string originator;
			parameters.TryGetValue("msisdn", out originator);

			string recipient;
			parameters.TryGetValue("to", out recipient);

			string text;
			parameters.TryGetValue("text", out text);
			// Bodies without text are dropped, which also discards callbacks that carry neither
			// status nor text.
			if (string.IsNullOrEmpty(text))
			{
				return;
			}

			var pdu = new OzPDU_SMS();
			pdu.NiceOriginator = originator;
			pdu.NiceRecipient = recipient;

			// Incoming text is always tagged as UCS2, in both the user data and the data coding
			// scheme, whatever characters it holds.
			var unicodeCharset = new OzSMSA_Charset();
			unicodeCharset.Value = OzSMSA_Charset.CharsetType.GSM_UCS2_16bit;

			pdu.TP_UD.Charset = unicodeCharset;
			pdu.TP_UD.Payload = text;
			pdu.TP_DCS.CharSet = unicodeCharset;

			// UDHI starts as not present and is switched on only when all the concatenation fields
			// below parse.
			pdu.FirstOctet.TP_UDHI.Value = OzSMSA_TP_UDHI.UDHIType.UDH_NotPresent;

			string sentTime;
			DateTime dateTime;
			if (parameters.TryGetValue("message-timestamp", out sentTime) && DateTime.TryParse(sentTime, out dateTime))
			{
				pdu.NiceSentTime = dateTime;
			}
			pdu.NiceReceivedTime = OzDateTime.Now;

			string concatStr, concatRefStr, concatTotalStr, concatPartStr;
			ushort concatRef;
			int concatTotal, concatPart;
			// All four concat fields must be present and numeric; if any fails, the message is
			// passed up as a single part without a header. The values are cast to bytes for the
			// 8-bit concatenation element, so concat-ref 5, concat-total 3 and concat-part 2 give
			// the bytes 5, 3, 2.
			if (parameters.TryGetValue("concat", out concatStr) && concatStr == "true" &&
				parameters.TryGetValue("concat-ref", out concatRefStr) && ushort.TryParse(concatRefStr, out concatRef) &&
				parameters.TryGetValue("concat-total", out concatTotalStr) && int.TryParse(concatTotalStr, out concatTotal) &&
				parameters.TryGetValue("concat-part", out concatPartStr) && int.TryParse(concatPartStr, out concatPart))
			{
				pdu.FirstOctet.TP_UDHI.Value = OzSMSA_TP_UDHI.UDHIType.UDH_Present;
				var udheConcatenated = new OzUDHE_Concatenated_8_bit(new[] { (byte)concatRef, (byte)concatTotal, (byte)concatPart });
				pdu.TP_UD.Udh.AddAttr<OzUDHE_Concatenated_8_bit>(udheConcatenated);
			}

			base.CallOnDataReceived(pdu);
		}

		public override bool IsSupportedDataTypeFromAbove(object data)
		{
			// Only SMS PDUs are accepted from the layer above.
			return data is OzPDU_SMS;
		}

		protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
		{
			var smsPdu = data as OzPDU_SMS;
			// RawPDU is filled from the PDU's text form before sending.
			smsPdu.RawPDU = new OzPDUString(smsPdu.ToString());

			var from = smsPdu.TP_OA.Address;
			var to = smsPdu.TP_RA.Address;
			var messageText = smsPdu.TP_UD.PayloadOriginalUnencoded;
			// Other charsets use PayloadOriginalUnencoded as it is.
			if (smsPdu.TP_UD.Charset.Value == OzSMSA_Charset.CharsetType.GSM_UCS2_16bit)
			{
				// Use ToString conversion because we need the text here (payload is the hexa decimal value of the text)
				messageText = CyneTraStrings.Ucs2ToString(smsPdu.TP_UD.PayloadOriginalUnencoded);
			}
			// The submit is reported (OnSubmitSuccessful/OnSubmitFailed) on Successful and Rejected.
			return SendData(from, to, messageText, out transferReferenceIDorErrorMessage) == OzProcResult.Success ? OzProcResult.Successful : OzProcResult.Rejected;
		}

		/// <summary>
		/// Sends a message with Nexmo API
		/// </summary>
		/// <param name="from">Sender</param>
		/// <param name="to">Recipient</param>
		/// <param name="text">Message text</param>
		/// <param name="transferReferenceIDorErrorMessage">Transfer reference id or error message</param>
		/// <returns>OzProcResult.Success if message successfully submitted, otherwise OzProcResult.Rejected</returns>
		public OzProcResult SendData(string from, string to, string text, out string transferReferenceIDorErrorMessage)
		{
			// The out value starts empty, so every early return leaves a defined string.
			transferReferenceIDorErrorMessage = string.Empty;

			// The recipient is checked before any request is built; an invalid number is logged
			// and rejected without contacting the service.
			if (!CyneTraStrings.isPhoneNumber(to.Trim()))
			{
				transferReferenceIDorErrorMessage = "Cannot send message, " + to + " is not a valid phone number!";
				OzLogger.Log(LogSource, LogLevel.Error, transferReferenceIDorErrorMessage);
				return OzProcResult.Rejected;
			}

			var requestParams = generateRequestParams(from, to, text);
			if (Config.CanLogCommunication)
			{
				// The logged body has api_secret masked, while the API key stays visible.
				OzLogger.Log(LogSource, LogLevel.Information, "Sending request: " + maskSecret(requestParams));
			}
			var requestParamsBytes = Encoding.UTF8.GetBytes(requestParams);

			// for outbound communication always use the TLS1.2 (on .NET 4.5)
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

			// A 10 second timeout applies; any exception from writing the body, executing the
			// request or reading the reply is logged and ends in Rejected.
			var webRequest = (HttpWebRequest)WebRequest.Create(NexmoURL);
			webRequest.Method = "POST";
			webRequest.ContentType = "application/x-www-form-urlencoded";
			webRequest.ContentLength = requestParamsBytes.Length;
			webRequest.UserAgent = Labeling.ProductTitleWithVersion;
			webRequest.Timeout = 10000;
			WebResponse response = null;
			try
			{
				var newStream = webRequest.GetRequestStream();
				newStream.Write(requestParamsBytes, 0, requestParamsBytes.Length);
				newStream.Close();

				response = OzWebRequestExecutor.Instance.ExecuteRequest(webRequest);
				var responseString = string.Empty;
				using (var reader = new System.IO.StreamReader(response.GetResponseStream(), Encoding.UTF8))
				{
					responseString = reader.ReadToEnd();
				}
				response.Close();

				if (Config.CanLogCommunication)
				{
					OzLogger.Log(LogSource, LogLevel.Information, "Received response: " + responseString);
				}

				return processResponse(responseString, out transferReferenceIDorErrorMessage);
			}
			catch (Exception ex)
			{
				if (response != null) { response.Close(); }
				OzLoggerAdvanced.LogException(LogSource, ex, "An error occured while sending request to Nexmo.");
			}
			return OzProcResult.Rejected;
		}

		private string generateRequestParams(string from, string to, string text)
		{
			var textType = "text";
			// Any character above 255 switches the type to unicode: é (233) keeps text, while ő
			// (337) selects unicode.
			if (containsUnicodeCharacter(text))
			{
				// Use unicode messaging if the text contains unicode characters, the default is messaging
				textType = "unicode";
			}
			var sb = new StringBuilder();
			// Every value except text is trimmed, so spaces in the message text are kept.
			appendRequestparam(sb, "from", from.Trim());
			appendRequestparam(sb, "to", to.Trim());
			appendRequestparam(sb, "text", text);
			appendRequestparam(sb, "type", textType);
			appendRequestparam(sb, "api_key", NexmoConfig.ApiKey.Trim());
			appendRequestparam(sb, "api_secret", NexmoConfig.Secret.Trim());

			return sb.ToString();
		}

		private string maskSecret(string requestParams)
		{
			// Replaces everything after api_secret= up to the next & or the end, so
			// &api_secret=abc becomes &api_secret=***.
			return Regex.Replace(requestParams, "api_secret=[^&]*", "api_secret=***");
		}

		private bool containsUnicodeCharacter(string input)
		{
			return input.Any(c => c > 255);
		}

		private void appendRequestparam(StringBuilder builder, string key, string value)
		{
			// Null or empty values are left out entirely, key included, so an empty sender sends
			// no from parameter. Other values are escaped with EscapeDataString, so a space
			// becomes %20.
			if (string.IsNullOrEmpty(value)) return;

			if (builder.Length > 0)
			{
				builder.Append("&");
			}
			builder.Append(key).Append("=").Append(Uri.EscapeDataString(value));
		}
		
		private OzProcResult processResponse(string responseString, out string transferIDOrErrorMessage)
		{
			transferIDOrErrorMessage = string.Empty;
			// An empty reply, one that fails to deserialize, or one with zero messages is Rejected
			// with an empty out value.
			if (string.IsNullOrEmpty(responseString)) return OzProcResult.Rejected;

			var nexmoResponse = OzSerialize.DeserializeJSON<OzNexmoResponse>(responseString);
			if (nexmoResponse == null || nexmoResponse.MessageCount == 0)
			{
				return OzProcResult.Rejected;
			}
			// Only the first message entry is examined. On success its MessageID is returned; on
			// any other status that ID is replaced by the status's display name and the response
			// is logged at error level.
			var singleResult = nexmoResponse.Messages[0];
			transferIDOrErrorMessage = singleResult.MessageID;

			var status = singleResult.Status;
			var logLevel = LogLevel.Information;
			if (status != OzNexmoMessageStatus.Success)
			{
				transferIDOrErrorMessage = OzA_NiceTypeName.Get(status);
				logLevel = LogLevel.Error;
			}

			var result = (status == OzNexmoMessageStatus.Success) ? OzProcResult.Success : OzProcResult.Rejected;
			OzLogger.Log(LogSource, logLevel, "Message response: " + singleResult.ToString());
			return result;
		}

	}
}
