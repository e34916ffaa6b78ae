/*
 * Protocol layer for MessageBird SMS. Sending: PerformSendData turns an OzPDU_SMS into originator,
 * body and recipient, plus optional settings for encoding, type, UDH and the report URL. It
 * submits these through the REST client created in PerformConnect, then maps the first recipient's
 * status to Successful or Rejected. Receiving: ProcessRequest takes a raw query string or body and
 * skips payloads already seen in a bounded list. It parses form-encoded or flat JSON key/value
 * pairs and builds either a delivery report or an inbound SMS, raised with CallOnDataReceived. The
 * class also supplies the REST client's proxy.
 */
using System;
using Ozeki.Base;
using Ozeki.Common;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using MessageBird.Net.ProxyConfigurationInjector;
using MessageBird.Net;
using MessageBird.Objects;
using System.Net;

namespace Ozeki
{
    [DataContract(Name = "OzP_MessageBird", Namespace = "Ozeki")]
    public class OzP_MessageBird : OzP, IProxyConfigurationInjector
    {
        public const string MessageBirdSubmitURL = "https://rest.messagebird.com/messages";

        /// <summary>
        /// Created in PerformConnect with this object as proxy injector and cleared in
        /// PerformDisconnect; SendMessage uses it without a null check.
        /// </summary>
        private IRestClient restClient = null;

        // should prevent processing of duplicate requests from MessageBird, which is common in case the HTTP request route is overloaded
        private List<string> _processedRequests = null;

        #region Constructor
        public OzP_MessageBird()
            : base("P:MessageBird")
        {
            init();
        }

        public OzP_MessageBird(OzConf_P acc)
            : base(acc, "P:MessageBird (" + acc.Name + ")")
        {
            init();
        }

        /// <summary>
        /// Both constructors call this, so the duplicate list exists after construction.
        /// </summary>
        private void init()
        {
            _processedRequests = new List<string>();
        }
        #endregion

        #region Duplicate requests followup
        /// <summary>
        /// Entries are appended at the end and dropped from index 0, so at most the 1000 most
        /// recent distinct payloads are kept; the 1001st evicts the oldest.
        /// </summary>
        private void AddProcessedRequest(string id)
        {
            if (_processedRequests == null)
            {
                return;
            }

            // Locking on the list itself makes the add, check and clear operations mutually
            // exclusive.
            lock (_processedRequests)
            {
                if (!_processedRequests.Contains(id))
                {
                    _processedRequests.Add(id);
                }

                // limit the buffer
                while (_processedRequests.Count > 1000)
                {
                    _processedRequests.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// A linear scan over up to 1000 stored payloads.
        /// </summary>
        private bool IsRequestProcessed(string id)
        {
            if (_processedRequests == null)
            {
                return false;
            }

            lock (_processedRequests)
            {
                return _processedRequests.Contains(id);
            }
        }

        private void ClearProcessedMessages()
        {
            if (_processedRequests == null)
            {
                return;
            }

            lock (_processedRequests)
            {
                _processedRequests.Clear();
            }
        }

        #endregion

        /// <summary>
        /// An 'as' cast, so this yields null for a config of another type; callers dereference it
        /// directly.
        /// </summary>
        private OzConf_P_MessageBird Conf_P_MessageBird
        {
            get { return Config as OzConf_P_MessageBird; }
        }

        protected override OzConnectionState PerformConnect()
        {
            // The key is read once here; the REST client keeps using it until the next connect.
            string key = Conf_P_MessageBird.AccessKey;
            restClient = new RestClient(key, this);
            return base.PerformConnect();
        }

        protected override void PerformDisconnect()
        {
            restClient = null;
     
            base.PerformDisconnect();
        }

        /// <summary>
        /// The proxy and URI passed in are ignored; the configured proxy is always returned.
        /// </summary>
        public IWebProxy InjectProxyConfiguration(IWebProxy webProxy, Uri uri)
        {
            return Conf_P_MessageBird.Proxy.ToWebProxy();
        }

        // HTTP
        public void ProcessRequest(string dataUrl)
        {
            // The whole raw payload is the duplicate key, so only byte-identical retransmissions
            // are skipped.
            if (IsRequestProcessed(dataUrl))
            {
                return; // already processed, must not be processed again (plus immediately return HTTP 200 to prevent additional re-transmissions)
            }

            AddProcessedRequest(dataUrl);
            OzLogger.Log(LogSource, LogLevel.Debug, "Received request from MessageBird: " + dataUrl);

            Dictionary<string, string> requestParams = new Dictionary<string, string>();
            char fieldSeparator = '&';
            char valueSeparator = '=';

            // message bird v1 protocol
            string requestDataMessageBirdV1 = dataUrl;
            // The whole string is decoded only to detect the JSON (v2) form; the v1 path splits
            // the undecoded text.
            string decodedData = OzHttpUtility.UrlDecode(dataUrl);

            // message bird v2 protocol detection
            if (decodedData.StartsWith("{") && decodedData.EndsWith("}"))
            {
                // Quotes and braces are stripped, and the text is then split on ',' and ':'. For
                // example, {"id":"abc","status":"delivered"} becomes id=abc and status=delivered.
                requestDataMessageBirdV1 = decodedData.Replace("\"", "").Replace("{", "").Replace("}", "");
                fieldSeparator = ',';
                valueSeparator = ':';
            }

            foreach (string param in requestDataMessageBirdV1.Split(fieldSeparator))
            {
                // The limit of 2 keeps later separators inside the value, so a time such as
                // 10:00:00 survives the ':' split.
                string[] keyValue = param.Split(new char[] { valueSeparator }, 2);
                // In v1, each part is URL-decoded after splitting, so an encoded '&' or '=' inside
                // a value does not split it: message=a%26b gives "a&b".
                if (fieldSeparator == '&')
                {
                    keyValue = keyValue.Select(s => OzHttpUtility.UrlDecode(s)).ToArray();
                }
                if (keyValue.Length == 0)
                {
                    continue;
                }
                else if (keyValue.Length == 1)
                {
                    // A bare key gets an empty value; for duplicate keys the first occurrence
                    // wins.
                    if (!requestParams.ContainsKey(keyValue[0]))
                    {
                        requestParams.Add(keyValue[0], string.Empty);
                    }
                }
                else if (!requestParams.ContainsKey(keyValue[0]))
                {
                    requestParams.Add(keyValue[0], keyValue[1]);
                }
            }

            ProcessRequestParams(requestParams);
        }

        private void ProcessRequestParams(Dictionary<string, string> requestParams)
        {
            string status;
            // The presence of a "status" key alone decides between a delivery report and an
            // inbound message.
            if (requestParams.TryGetValue("status", out status))
            {
                //Delivery report
                caseOfDeliveryReport(requestParams);
            }
            else
            {
                //Incoming message
                caseOfInboundMessage(requestParams);
            }
        }

        private void caseOfDeliveryReport(Dictionary<string, string> parameters)
        {
            //ID
            string id;
            // A report without both id and status is dropped without notice.
            if (!parameters.TryGetValue("id",out id))
            {
                return;
            }

            //Status
            string statusString;
            if (!parameters.TryGetValue("status", out statusString))
            {
                return;
            }

            // MessageBird's id goes into TP_MR, and the discharge time is set to the time of
            // receipt.
            OzPDU_SMS_MO_DELIVERY_REPORT message = new OzPDU_SMS_MO_DELIVERY_REPORT();
            //Discharge time
            message.TP_DT.Value = OzDateTime.Now;
            //TP-MR
            message.TP_MR.StringValue = id;
            //Status
            if (statusString == "delivered")
            {
                message.TP_ST.Value = OzDeliveryReport.DeliveryStatusType.Delivered;
            }
            else
            {
                message.TP_ST.Value = OzDeliveryReport.DeliveryStatusType.Pending;
            }
            //Recipient
            string recipient;
            if (parameters.TryGetValue("recipient", out recipient))
            {
                message.TP_RA.Address = recipient;
            }
            //Service centre timestamp
            string serviceCenterTimeStamp;
            // TP_SCTS is only set when statusDatetime is present; a value that fails to parse
            // falls back to now.
            if (parameters.TryGetValue("statusDatetime", out serviceCenterTimeStamp))
            {
                DateTime timeStamp;
                if (!DateTime.TryParse(serviceCenterTimeStamp, out timeStamp))
                {
                    timeStamp = OzDateTime.Now; //If the request's value is unparsable, the current time will be used
                }
                message.TP_SCTS.Value = timeStamp;
            }

            CallOnDataReceived(message);
        }

        private void caseOfInboundMessage(Dictionary<string, string> parameters)
        {
            //Sender
            string sender;
            // A missing sender or recipient leaves null in the PDU; only an empty body stops
            // processing.
            parameters.TryGetValue("sender", out sender);

            //Recipient
            string recipient;
            parameters.TryGetValue("recipient", out recipient);

            //Message body
            string messageBody;
            parameters.TryGetValue("message", out messageBody);
            if (string.IsNullOrEmpty(messageBody))
            {
                return;
            }

            OzPDU_SMS pdu = new OzPDU_SMS();
            pdu.NiceOriginator = sender;
            pdu.NiceRecipient = recipient;            
            OzSMSA_Charset charset = new OzSMSA_Charset();
            // Inbound text is always marked UCS2 with no UDH, whatever encoding MessageBird used.
            charset.Value = OzSMSA_Charset.CharsetType.GSM_UCS2_16bit;
            pdu.TP_UD.Charset = charset;
            pdu.TP_UD.Payload = messageBody;
            pdu.TP_DCS.CharSet = charset;

            pdu.FirstOctet.TP_UDHI.Value = OzSMSA_TP_UDHI.UDHIType.UDH_NotPresent;

            //Send time
            string createdDatetime;
            DateTime date;
            // The sent time is set only when createdDatetime is present and parses.
            if (parameters.TryGetValue("createdDatetime", out createdDatetime) && DateTime.TryParse(createdDatetime,out date))
            {
                pdu.NiceSentTime = date;
            }

            //Receive time
            pdu.NiceReceivedTime = OzDateTime.Now;

            CallOnDataReceived(pdu);
        }

        public override bool IsSupportedDataTypeFromAbove(object data)
        {
            // Limits accepted data to OzPDU_SMS, which PerformSendData's 'as' cast relies on.
            return (data is OzPDU_SMS);
        }

        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            OzPDU_SMS message = data as OzPDU_SMS;
            message.RawPDU = new OzPDUString(message.ToString());
            // A leading '+' becomes "00", so "+441234" is sent as "00441234".
            string originator = message.TP_OA.Address.Replace("+", "00");

            long recipient;
            try
            {
                // long.Parse accepts a leading sign, so "+441234" becomes 441234; any other
                // non-digit rejects the message.
                recipient = long.Parse(message.TP_RA.Address);
            }
            catch
            {
                transferReferenceIDorErrorMessage = "Invalid recipient address: " + message.TP_RA.Address;
                return OzProcResult.Rejected;
            }

            //Body
            string body;
            
            MessageOptionalArguments messageArgs = new MessageOptionalArguments();
            // Binary bodies go out as hex with type Binary, UCS2 bodies as Unicode text, and
            // everything else as plain text. The UDH is passed as hex under "udh" only in the
            // binary and UCS2 cases.
            if (message.IsBinary())
            {
                body = message.TP_UD.Bytes.ToHexString();
               
                messageArgs.Encoding = DataEncoding.Plain;
                messageArgs.Type = MessageType.Binary;
               
                if (message.FirstOctet.TP_UDHI.Value == OzSMSA_TP_UDHI.UDHIType.UDH_Present)
                {
                    string udh = message.TP_UD.Udh.Bytes.ToHexString();
                    messageArgs.TypeDetails = new System.Collections.Hashtable();
                    messageArgs.TypeDetails.Add("udh", udh);
                }
            }
            else if (message.IsUCS2())
            {
                body = message.TP_UD.PayloadOriginalUnencoded;

                messageArgs.Encoding = DataEncoding.Unicode;
                messageArgs.Type = MessageType.Sms;

                if (message.FirstOctet.TP_UDHI.Value == OzSMSA_TP_UDHI.UDHIType.UDH_Present)
                {
                    string udh = message.TP_UD.Udh.Bytes.ToHexString();
                    messageArgs.TypeDetails = new System.Collections.Hashtable();
                    messageArgs.TypeDetails.Add("udh", udh);
                }
            }
            else
            {
                body = message.TP_UD.PayloadOriginalUnencoded;

                messageArgs.Encoding = DataEncoding.Plain;
                messageArgs.Type = MessageType.Sms;
            }            

            // Adds the report URL and reference only when the listener is enabled.
            appendCallbackURLForDeliveryReport(message.ID, messageArgs);

            Message result;
            try
            {
                // Validation and REST errors both end up here and are returned as Rejected, with
                // the chained exception messages.
                result = SendMessage(originator, body, new long[] { recipient }, messageArgs);
            }
            catch (Exception ex)
            {
                transferReferenceIDorErrorMessage = rollUpEx(ex);
                return OzProcResult.Rejected;
            }

            // The submit is reported (OnSubmitSuccessful/OnSubmitFailed) on Successful and Rejected.
            return processResult(result, out transferReferenceIDorErrorMessage) == OzProcResult.Success ? OzProcResult.Successful : OzProcResult.Rejected;
        }

        /// <summary>
        /// Innermost message first: an outer "A" wrapping an inner "B" gives "B; A".
        /// </summary>
        private string rollUpEx(Exception e)
        {
            StringBuilder sb = new StringBuilder();
            if (e.InnerException != null)
            {
                sb.Append(rollUpEx(e.InnerException));
                sb.Append("; ");
            }
 
            sb.Append(e.Message);
            return sb.ToString();
        }

        /// <summary>
        /// The library validators throw on a blank originator or body, an empty recipient list, or
        /// an invalid message type; PerformSendData catches these.
        /// </summary>
        private Message SendMessage(string originator, string body, long[] msisdns, MessageOptionalArguments optionalArguments = null)
        {
            MessageBird.Utilities.ParameterValidator.IsNotNullOrWhiteSpace(originator, "originator");
            MessageBird.Utilities.ParameterValidator.IsNotNullOrWhiteSpace(body, "body");
            MessageBird.Utilities.ParameterValidator.ContainsAtLeast(msisdns, 1, "msisdns");

            if (optionalArguments != null)
            {
                MessageBird.Utilities.ParameterValidator.IsValidMessageType(optionalArguments.Type);
            }

            Recipients recipients = new Recipients(msisdns);
            MessageBird.Resources.Messages messages = new MessageBird.Resources.Messages(new Message(originator, body, recipients, optionalArguments));
            // The 'as' cast yields null for an unexpected response object, and processResult
            // treats null as a failure.
            return restClient.Create(messages).Object as Message;
        }

        private OzProcResult processResult(Message result,out string submitReferenceOrErrorMessage)
        {
            OzLogger.Log(LogSource, LogLevel.Debug, "MessageBird response: " + (result != null ? result.ToString() : "null"));

            // A missing response or empty recipient list counts as a failure, with an explanatory
            // message.
            if (result == null || result.Recipients == null || result.Recipients.Items == null || result.Recipients.Items.Count == 0)
            {
                submitReferenceOrErrorMessage = "Status result not found in MessageBird response.";
                OzLogger.Log(LogSource, LogLevel.Debug, submitReferenceOrErrorMessage);
                return OzProcResult.Failed;
            }

            // Only the first recipient is checked, which matches the single-recipient array that
            // SendMessage is given.
            Recipient resultForRecipient = result.Recipients.Items[0];
            // Sent, Delivered and Scheduled count as accepted, with MessageBird's message id as
            // the reference; any other status fails.
            if (resultForRecipient.Status == Recipient.RecipientStatus.Sent ||
                resultForRecipient.Status == Recipient.RecipientStatus.Delivered ||
                resultForRecipient.Status == Recipient.RecipientStatus.Scheduled)
            {
                submitReferenceOrErrorMessage = result.Id;
                return OzProcResult.Success;
            }
            else
            {
                submitReferenceOrErrorMessage = "Message not accepted. MesssageBird status: " + resultForRecipient.Status.ToString();
                return OzProcResult.Failed;
            }
        }

        private void appendCallbackURLForDeliveryReport(string pduID, MessageOptionalArguments messageArgs)
        {
            // Without a listener, no report URL is sent, so no delivery reports come back.
            if (!Conf_P_MessageBird.CreateListener)
            {
                return;
            }

            string url = Conf_P_MessageBird.GetCallBackURLBase();
            messageArgs.ReportUrl = url;
            // The PDU's own ID travels as the MessageBird reference.
            messageArgs.Reference = pduID;
        }
    }   
}
