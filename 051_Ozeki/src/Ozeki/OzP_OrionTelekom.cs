/*
 * Connects the messaging core to an SMS HTTP API. Outgoing delivery tasks become a JSON POST that
 * is sent synchronously, and the reply becomes either a reference ID or an error text. Inbound SMS
 * and delivery report callbacks arrive as query-string dictionaries and are turned into OzMessage
 * objects raised through CallOnDataReceived. PerformSendData leads to sendSms, which chains
 * getPostDataSend, createDownloadParams, httpDownload and processResponseSend in that order. Both
 * inbound handlers read parameters through getParamStr, so a missing parameter throws and is
 * answered with status 400. All settings are read through ConfigOfImpl.
 */
using System;
using System.Collections.Generic;
using Ozeki.Libs.Rest;
using Newtonsoft.Json.Linq;
using CyneTra;

namespace Ozeki
{
    /// <summary>
    /// Orion Telekom provider class.
    /// </summary>
    class OzP_OrionTelekom : OzP
    {
        #region Methods

        /// <summary>
        /// Is this supported data type from above.
        /// </summary>
        /// <param name="data">From above data.</param>
        /// <returns></returns>
        public override bool IsSupportedDataTypeFromAbove(object data)
        {
            // Only message delivery tasks are accepted for sending; PerformSendData rejects
            // anything else with an error result.
            return data is OzMessageDeliveryTask;
        }

        /// <summary>
        /// Is this supported data type from below.
        /// </summary>
        /// <param name="data">From low data.</param>
        /// <returns></returns>
        public override bool IsSupportedDataTypeFromBelow(object data)
        {
            return data is OzPDU;
        }

        /// <summary>
        /// Convert to string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Orion Telekom";
        }

        /// <summary>
        /// Configuration
        /// </summary>
        public OzConf_P_OrionTelekomClient ConfigOfImpl
        {
            // The as cast yields null when the base Config holds a different configuration type,
            // so every member that dereferences this property needs the provider to be built with
            // OzConf_P_OrionTelekomClient.
            get { return this.Config as OzConf_P_OrionTelekomClient; }
        }

        /// <summary>
        /// Performs connection
        /// </summary>
        /// <returns></returns>
        protected override OzConnectionState PerformConnect()
        {
            // No connection handshake of its own: sending opens a fresh HTTP request per message,
            // so connect and disconnect only run the base behaviour.
            return base.PerformConnect();
        }

        /// <summary>
        /// Performs disconnect
        /// </summary>
        protected override void PerformDisconnect()
        {
            base.PerformDisconnect();
        }

        /// <summary>
        /// Process receive delivery report request.
        /// </summary>
        /// <returns>Response.</returns>
        public string ProcessRequestReceiveDeliveryReport(Dictionary<string, string> queryString, out int statusCode)
        {
            try
            {
                // Throws when msg_id, status, desc or provider is missing; the catch below turns
                // that into a 400 reply carrying the "Missing parameter: ..." text.
                OzDeliveryReport report = createDeliveryReport(queryString);

                // Create an OzMessage from delivery report.
                OzMessage message = new OzMessage();
                message.FromAddress = report.FromAddress;
                message.ToAddress = report.ToAddress;
                message.Text = report.ToString();
                message.Tags.AddTag("DeliveryReport");
                // Report details are attached as tags as well as text, so consumers can read
                // fields without parsing the text built by the report's ToString.
                message.Tags.AddTag(report.ToTags(), false);

                // Raise on data received event.
                CallOnDataReceived(message);

                // Return success.
                statusCode = 200;
                // The callback is acknowledged with 200 and the body "success" only after the
                // message has been handed on.
                return "success";
            }
            catch(Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Error while processing \"receivedeliveryreport\" request. " + ex.Message);
                statusCode = 400;
                return ex.Message;
            }
        }

        public void LogHttpTraffic(string prefix, string data)
        {
            // Gated by the same CanLogCommunication switch as httpDownload; the data is logged
            // exactly as passed in.
            if (!ConfigOfImpl.CanLogCommunication)
            {
                return;
            }
            OzLogger.Log(LogSource, LogLevel.Debug, prefix, data, false, false);
        }

        private OzDeliveryReport createDeliveryReport(Dictionary<string, string> queryString)
        {
            string messageId = getParamStr(queryString, "msg_id");
            string status = getParamStr(queryString, "status");
            string desc = getParamStr(queryString, "desc");
            string provider = getParamStr(queryString, "provider");

            OzDeliveryReport report = new OzDeliveryReport();
            report.FromAddress = "";
            report.ToAddress = "";
            report.SubmitDate = OzDateTime.Now;
            report.SubmitReference = messageId;
            // Only the exact string "1" counts as delivered; any other value, including "", marks
            // the report NotDelivered.
            report.DeliveryStatus = (status == "1")
                ? OzDeliveryReport.DeliveryStatusType.Delivered : OzDeliveryReport.DeliveryStatusType.NotDelivered;
            report.DeliveryDate = OzDateTime.Now;
            report.DeliveredToAddress = "";
            // The original desc and provider stay in the parentheses because the helpers reassign
            // only their own parameter copies. For example, desc "delivrd" with provider "xyz"
            // gives "Message is successfully delivered. (delivrd), Provider: XYZ (xyz)".
            report.StatusMessage = this.getDescMeaning(desc) + " (" + desc + "), Provider: " + this.getProviderMeaning(provider) + " (" + provider + ")";
            return report;
        }

        /// <summary>
        /// Parse text of the given desc status result.
        /// </summary>
        /// <param name="desc">Status</param>
        /// <returns></returns>
        private string getDescMeaning(string desc)
        {
            // Normalising first makes the lookup case- and space-insensitive; an unknown code is
            // returned in its trimmed upper-case form rather than as received.
            desc = desc.Trim().ToUpper();
            switch (desc)
            {
                case "DELIVRD": return "Message is successfully delivered.";
                case "EXPIRED": return "Message couldn't be delivered in period of 24 hours and expired.";
                case "UNDELIV": return "Message can't be delivered to this recipient.";
                case "DELETED": return "Message is deleted from SMS center of the operator.";
                case "ACCEPTD": return "Message is accepted by SMS center of the operator.";
                case "REJECTD": return "SMS center of the operator rejected sending.";
                case "UNKNOWN": return "Unknown status.";
                default: return desc;
            }
        }

        /// <summary>
        /// Parse provider of the given provider text
        /// </summary>
        /// <param name="provider">Provider</param>
        /// <returns></returns>
        private string getProviderMeaning(string provider)
        {
            // Same normalisation as getDescMeaning; unrecognised provider codes fall through to
            // the default case and come back trimmed and upper-cased.
            provider = provider.Trim().ToUpper();
            switch (provider)
            {
                case "YETTEL/SRB": return "Yettel Srbija";
                case "YETTEL_OTP/SRB": return "Yettel Srbija, OTP messages";
                case "A1/SRB": return "A1 Srbija";
                case "MTS/SRB": return "MTS Srbija ";
                case "GLOBALTEL/SRB": return  "Globaltel Srbija";
                case "INO_SMS": return "INO provider";
                case "OP": return "Unknown provider";
                default: return provider;
            }
        }

        private string getParamStr(Dictionary<string, string> data, string paramName)
        {
            string value;
            // A parameter that is present but empty is returned as ""; only an absent key throws.
            if (!data.TryGetValue(paramName, out value))
            {
                throw new Exception("Missing parameter: " + paramName);
            }
            return value;
        }

        /// <summary>
        /// Process receive SMS request.
        /// </summary>
        /// <returns>Response.</returns>
        public string ProcessRequestReceiveSms(Dictionary<string, string> queryString, out int statusCode)
        {
            try
            {
                string messageId = getParamStr(queryString, "msg_id");
                string msisdn = getParamStr(queryString, "msisdn");
                string messageText = getParamStr(queryString, "message");
                string operatorName = getParamStr(queryString, "operator");
                string shortId = getParamStr(queryString, "short_id");

                // Create an OzMessage from SMS.
                OzMessage message = new OzMessage();
                // Strips any leading plus signs before adding exactly one, so "123" and "+123"
                // both become "+123".
                message.FromAddress = "+" + msisdn.TrimStart('+');
                // The short code gets a plus only when the helper judges the prefixed form to be
                // an international number; otherwise it is kept as received.
                message.ToAddress = CyneTraStrings.isPhoneNumberInternational("+" + shortId) ? "+" + shortId : shortId;
                message.Text = messageText;                
                message.ReceivedDate = OzDateTime.Now;
                message.AddTag("OrionTelekom_msg_id", messageId);
                message.AddTag("OrionTelekom_operator", operatorName);

                // Raise on data received event.
                CallOnDataReceived(message);

                // Return success.
                statusCode = 200;
                // Success is answered with 200 and an empty body; errors return 400 with the
                // exception message.
                return "";
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Error while processing \"receivesms\" request. " + ex.Message);
                statusCode = 400;
                return ex.Message;
            }
        }


        /// <summary>
        /// Perform send data
        /// </summary>
        /// <param name="data">Data to be send</param>
        /// <param name="transferReferenceIDorErrorMessage">Contains reference ID from the server</param>
        /// <returns>Process result</returns>
        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            OzMessageDeliveryTask task = data as OzMessageDeliveryTask;
            // A payload that is not a delivery task fails without any HTTP call.
            if (task == null)
            {
                transferReferenceIDorErrorMessage = "Unsupported PDU format";
                return OzProcResult.Error;
            }
            return this.sendSms(task, out transferReferenceIDorErrorMessage);                        
        }

        private OzProcResult sendSms(OzMessageDeliveryTask task, out string transferReferenceIdOrErrorMessage)
        {
            string postData = this.getPostDataSend(task);
            OzHttpDownloadParams downParams = this.createDownloadParams(postData);
            // A failed transport (no response, timeout, connection error) is reported with the
            // download error text and logged at error level before any status code is examined.
            if (!this.httpDownload(downParams))
            {
                transferReferenceIdOrErrorMessage = "HTTP request error occurred. " + downParams.Error;
                OzLogger.Log(LogSource, LogLevel.Error, transferReferenceIdOrErrorMessage);
                return OzProcResult.Error;
            }

            return this.processResponseSend(task, downParams, out transferReferenceIdOrErrorMessage);
        }

        private OzProcResult processResponseSend(OzMessageDeliveryTask task, OzHttpDownloadParams downParams,
            out string transferReferenceIdOrErrorMessage)
        {
            try
            {
                // Both 200 and 202 count as success. The reference ID may still be "" when the
                // body holds no usable id, because parseMessageId returns "" in that case instead
                // of failing.
                if (downParams.ResponseStatusCode == System.Net.HttpStatusCode.OK ||
                    downParams.ResponseStatusCode == System.Net.HttpStatusCode.Accepted)
                {
                    transferReferenceIdOrErrorMessage = this.parseMessageId(downParams.ResponseString);
                    return OzProcResult.Success;
                }

                if (downParams.ResponseStatusCode == System.Net.HttpStatusCode.PaymentRequired)
                {
                    transferReferenceIdOrErrorMessage = "Client does not have enough credits for sending messages.";
                    return OzProcResult.Error;
                }

                if (downParams.ResponseStatusCode ==  System.Net.HttpStatusCode.Forbidden)
                {
                    transferReferenceIdOrErrorMessage = "Login parameters are incorrect.";
                    return OzProcResult.Error;
                }

                // For other statuses the body is matched to a known error text. A 400 with the
                // body "Invalid number" gives "Unexpected error occurred. Phone number is
                // incorrect. HTTP status code: 400, HTTP response: Invalid number".
                string meaning = this.getSendErrorMeaning(downParams.ResponseString);
                transferReferenceIdOrErrorMessage = string.Format(
                    "Unexpected error occurred. {0} HTTP status code: {1}, HTTP response: {2}", meaning, (int)downParams.ResponseStatusCode, downParams.ResponseString);
                return OzProcResult.Error;
            }
            catch (Exception ex)
            {
                // Exceptions from JSON parsing in parseMessageId land here, so a malformed success
                // body becomes an Error result with the raw response logged.
                transferReferenceIdOrErrorMessage = ex.Message;
                OzLogger.Log(LogSource, LogLevel.Error, "Could not parse server response. " + ex.Message + " Response: " + downParams.ResponseString);
                return OzProcResult.Error;
            }
        }

        private string parseMessageId(string respStr)
        {
            // Expects a body like {"ok":[{"id":"abc"}]}, which yields "abc".
            var token = OzSerialize.DeserializeNJSON<JObject>(respStr)["ok"];
            if (token.Type != JTokenType.Array)
            {
                return "";
            }

            // Children<JObject> skips non-object elements, and the loop returns on the first
            // object found, so only the first id is ever used.
            foreach (var idToken in token.Children<JObject>())
            {
                var messageIdToken = idToken["id"];
                if (messageIdToken.Type != JTokenType.String)
                {
                    return "";
                }
                return messageIdToken.Value<string>();
            }
            return "";
        }
        
        private string getPostDataSend(OzMessageDeliveryTask task)
        {
            OzMessage msg = task.Message;
            // With Overridable set, the message's own sender is used; otherwise the configured
            // PhoneNumber always replaces it.
            string originator = (this.ConfigOfImpl.Overridable) ? msg.FromAddress : this.ConfigOfImpl.PhoneNumber;

            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("username", this.ConfigOfImpl.Username);
            param.Add("password", this.ConfigOfImpl.Password);
            // Leading plus signs are removed from both numbers, so "+123" is sent as "123".
            param.Add("originator", originator.TrimStart('+'));
            // The recipient is sent as a one-element array.
            param.Add("msisdn", new string[] { msg.ToAddress.TrimStart('+') });

            // Any character above code 127 switches the request to unicode type; pure ASCII text
            // omits the type field entirely.
            if (!this.isAsciiOnly(msg.Text))
            {
                param.Add("type", "unicode");
            }

            param.Add("message", msg.Text);
            param.Add("sequence", msg.ID);

            // A scheduled start is sent only when the send time is later than the creation time,
            // using the sortable "s" format (yyyy-MM-ddTHH:mm:ss) without an offset.
            if (msg.TimeToSend > msg.CreateDate)
            {
                param.Add("start", msg.TimeToSend.ToString("s"));
            }

            if (this.ConfigOfImpl.RequestDeliveryReport)
            {
                // The dr flag is only ever added with the value true; when delivery reports are
                // off the field is left out rather than sent as false.
                param.Add("dr", this.ConfigOfImpl.RequestDeliveryReport);
            }

            return OzSerialize.SerializeNJSON(param);
        }

        private string getSendErrorMeaning(string resp)
        {
            // Matching is done on a lower-cased copy, so when nothing matches the caller receives
            // the lower-cased body, not the original.
            resp = resp.ToLower();
            if (resp.Contains("invalid number")) return "Phone number is incorrect.";
            if (resp.Contains("blacklisted")) return "Phone number is blacklisted.";
            if (resp.Contains("invalid originator")) return "Incorrect originator.";
            if (resp.Contains("system error")) return "System error. If this repeats, please contact Akton.";
            if (resp.Contains("message too long")) return "The message is too long.";
            return resp;
        }

        private OzHttpDownloadParams createDownloadParams(string postData)
        {
            // Builds a synchronous POST with a 15 second timeout and keep-alive enabled; the body
            // is the JSON built by getPostDataSend.
            OzHttpDownloadParams param = new OzHttpDownloadParams()
            {
                KeepAlive = true,
                RequestMethod = HTTPRequestMethod.POST,
                Url = "https://bulk.dopler.rs/api/send",
                TimeoutInSec = 15
            };

            // Configure proxy.
            param.ProxyConfig = new OzConf_HttpClient();
            // Proxy and HTTPS client settings are taken from the provider configuration for every
            // request, so changes apply from the next send onward.
            param.ProxyConfig.Proxy = this.ConfigOfImpl.Proxy;
            param.ProxyConfig.HttpsClient = this.ConfigOfImpl.HttpsClient;
            param.DisableCertificateValidation = false;
            param.DisableExpect100Continue = true;
            param.DisableAttachOzekiHeaders = true;
            param.PostData = postData;

            param.Async = false;
            // Sets a JSON content type to match the serialized body.
            param.SetContentTypeToJSON(false);

            return param;
        }

        private bool httpDownload(OzHttpDownloadParams downParams)
        {
            if (!OzHttpClient.HttpDownload(downParams))
            {
                // On failure only the request is logged, since a response may not exist.
                if (this.ConfigOfImpl.CanLogCommunication)
                {
                    OzLogger.Log(LogSource, LogLevel.Debug, "-->", this.removeSensitiveData(downParams.LogRequest), false, false);
                }
                return false;
            }

            if (this.ConfigOfImpl.CanLogCommunication)
            {
                // Both directions go through removeSensitiveData, so the configured username and
                // password are replaced by placeholder text before they reach the log.
                OzLogger.Log(LogSource, LogLevel.Debug, "-->", this.removeSensitiveData(downParams.LogRequest), false, false);
                OzLogger.Log(LogSource, LogLevel.Debug, "<--", this.removeSensitiveData(downParams.LogResponse), false, false);
            }

            return true;
        }

        private bool isAsciiOnly(string s)
        {
            foreach (var c in s)
            {
                // Code points above 127 lie outside 7-bit ASCII; for example, "héllo" fails on 'é'
                // (233).
                if (c > 127)
                {
                    return false;
                }
            }
            return true;
        }

        private string removeSensitiveData(string str)
        {
            // Overwrite sensitive information before logging.
            return str.Replace(this.ConfigOfImpl.Username, "usernameremovedfromlog")
                .Replace(this.ConfigOfImpl.Password, "passwordremovedfromlog");
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public OzP_OrionTelekom()
        {
           
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="conf">configuration</param>
        public OzP_OrionTelekom(OzConf_P_OrionTelekomClient conf)
            : base(conf, "P:OrionTelekom (" + conf.Name + ")")
        {
        }

        #endregion
    }
}
