/*
 * Sends SMS messages as a single synchronous HTTP POST to a configured REST endpoint, acting as a
 * protocol layer that takes message delivery tasks from above. For each task, CreateDownloadParams
 * builds headers and a body, either from the custom post data template or from the configured data
 * fields. In both cases $originator and $recipient are replaced by addresses reformatted per
 * config. The response is optionally checked for a success status code, parsed as JSON, compared
 * field by field against expected values, and searched for a submit reference. Every failure
 * inside submitSms is caught and turned into an error message, which PerformSendData reports as a
 * rejection.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzP_HttpRestSMS : OzP, IOzNetworkServiceAuthentication
    {
        OzNetworkServiceAuthentication _auth;

        public override string ProtocolName { get { return "HTTPRESTSMS"; } }

        /// <summary>
        /// Only delivery tasks are accepted from the layer above; PerformSendData sends nothing for
        /// any other object.
        /// </summary>
        public override bool IsSupportedDataTypeFromAbove(object data)
        {
            return data is OzMessageDeliveryTask;
        }

        public override bool IsSupportedDataTypeFromBelow(object data)
        {
            return data is OzPDU;
        }

        /// <summary>
        /// Created on first read and then reused for the layer's lifetime.
        /// </summary>
        public OzNetworkServiceAuthentication Auth { get { return _auth ?? (_auth = new OzNetworkServiceAuthentication()); } }

        public override string ToString()
        {
           return "HTTP REST SMS";
        }

        /// <summary>
        /// Uses as, so this is null when Config is some other type; log checks for that, while the
        /// other readers assume it is set.
        /// </summary>
        public OzConf_P_HttpRestSMS ConfigOfImpl { get { return Config as OzConf_P_HttpRestSMS; } }

        public override bool UseThread { get { return true; } }

        #region PostData

        /// <summary>
        /// A non-empty CustomPostData template replaces the data fields entirely; the fields are
        /// used only when the template is null or empty.
        /// </summary>
        string getPostData(OzMessage msg)
        {
            if (!String.IsNullOrEmpty(ConfigOfImpl.CustomPostData))
            {
                return getCustomPostData(msg);
            }

            var dataFields = evaluateDataFields(msg);

            return getPostData(dataFields);
        }

        /// <summary>
        /// Json serializes the field dictionary and UrlEncoded joins it as form parameters. Any
        /// other format throws NotSupportedException, which submitSms turns into an error result.
        /// </summary>
        string getPostData(Dictionary<string, string> dataFields)
        {
            switch (ConfigOfImpl.DataFormat)
            {
                case OzHttpContentType.Json: return OzSerialize.ConvertToJson(dataFields);
                case OzHttpContentType.UrlEncoded: return convertToUrlParams(dataFields);
                default:
                    var formatName = OzA_NiceTypeName.Get(ConfigOfImpl.DataFormat);
                    throw new NotSupportedException("HTTP Content-Type is not supported by HTTP REST SMS client: " + formatName);
            }
        }

        /// <summary>
        /// Phone numbers are substituted before the other keywords, and both passes use the encoder
        /// that matches the body format, so values inserted into a JSON string literal or a form
        /// body are escaped for that format. Unlike the data-field path, the finished template is
        /// not encoded again afterwards.
        /// </summary>
        string getCustomPostData(OzMessage msg)
        {
            switch (ConfigOfImpl.DataFormat)
            {
                case OzHttpContentType.Json: return OzDataField.ReplaceKeywords(replacePhoneNumbers(ConfigOfImpl.CustomPostData, msg, OzHttpUtility.JavaScriptStringEncode), msg, OzHttpUtility.JavaScriptStringEncode);
                case OzHttpContentType.UrlEncoded: return OzDataField.ReplaceKeywords(replacePhoneNumbers(ConfigOfImpl.CustomPostData, msg, CyneTraStrings.UrlEncode), msg, CyneTraStrings.UrlEncode);
                default:
                    var formatName = OzA_NiceTypeName.Get(ConfigOfImpl.DataFormat);
                    throw new NotSupportedException("HTTP Content-Type is not supported by HTTP REST SMS client: " + formatName);
            }
        }

        /// <summary>
        /// Each key and value is encoded with OzHttpUtility.UrlEncode and the pairs are joined with
        /// &amp;, so fields to and text give to=...&amp;text=...; an empty dictionary yields an
        /// empty body.
        /// </summary>
        string convertToUrlParams(Dictionary<string, string> dataFields)
        {
            var urlFields = dataFields
                .Select(kvp => $"{OzHttpUtility.UrlEncode(kvp.Key)}={OzHttpUtility.UrlEncode(kvp.Value)}");

            return String.Join("&", urlFields);
        }

        /// <summary>
        /// Works on a copy, so keyword replacement never changes the configured fields.
        /// </summary>
        Dictionary<string, string> evaluateDataFields(OzMessage msg)
        {
            var dataFields = GetDataFields();
            return ReplaceKeywords(dataFields, msg);
        }

        /// <summary>
        /// Virtual so a derived layer can supply its own fields; a null config dictionary comes
        /// back as an empty one through CreateCopy.
        /// </summary>
        protected virtual Dictionary<string, string> GetDataFields()
        {
            return CreateCopy(ConfigOfImpl.DataFields);
        }

        #endregion PostData

        #region Response validation

        /// <summary>
        /// Skips everything when validation is off. Any exception from the overridable check is
        /// rethrown as a plain Exception whose message gets a prefix, which drops the original
        /// exception type and stack.
        /// </summary>
        void validateResponse_ThrowIfFailed(OzHttpDownloadParams reqParams, JToken downParams)
        {
            if (!ConfigOfImpl.ResponseFieldValidationEnabled)
            {
                return;
            }

            try
            {
                ValidateResponse_ThrowIfFailed(downParams, reqParams);
            }
            catch (Exception ex)
            {
                throw new Exception("Response validation failed. " + ex.Message);
            }
        }

        // This method may be overridden by derived classes in order to add additional validation logic
        protected virtual void ValidateResponse_ThrowIfFailed(JToken jsonRoot, OzHttpDownloadParams downParams)
        {
            // Expected fields are checked in turn and the first mismatch throws; with no
            // configured response fields, every response passes.
            foreach (var fieldExpected in getResponseFields())
            {
                throwIfFieldValidationFailed(jsonRoot, fieldExpected);
            }
        }

        /// <summary>
        /// A missing key, a null root or an invalid path all make getJsonFieldValue return null and
        /// throw here. Otherwise both values lose all whitespace before an exact, case-sensitive
        /// comparison. JToken.ToString indents objects, so received {"ok": true} still matches
        /// expected {"ok":true}, but OK does not match ok.
        /// </summary>
        void throwIfFieldValidationFailed(JToken jsonRoot, KeyValuePair<string, string> fieldExpected)
        {
            var fieldReceived = getJsonFieldValue(jsonRoot, fieldExpected.Key);
            if (fieldReceived == null)
            {
                throw new Exception("Field key is not present in JSON response: " + fieldExpected.Key);
            }

            var fieldReceived_NoWs = System.Text.RegularExpressions.Regex.Replace(fieldReceived, @"\s+", "");
            var fieldExpected_NoWs = System.Text.RegularExpressions.Regex.Replace(fieldExpected.Value, @"\s+", "");

            if (fieldReceived_NoWs != fieldExpected_NoWs)
            {
                throw new Exception("Response field value is not equal to the expected one. Expected: " +
                    fieldExpected.Key + "==" + fieldExpected.Value +
                    ", Present: " + fieldExpected.Key + "==" + fieldReceived);
            }
        }

        Dictionary<string, string> getResponseFields()
        {
            return CreateCopy(ConfigOfImpl.ResponseFields);
        }

        #endregion Response validation

        /// <summary>
        /// Returns null instead of throwing when the text cannot be read as a JObject. Non-JSON
        /// bodies therefore still reach validation and the submit reference lookup, which then see
        /// a null root.
        /// </summary>
        protected JToken DeserializeNJSON(string json)
        {
            try
            {
                return OzSerialize.DeserializeNJSON<JObject>(json)?.Root;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// fieldName is a SelectToken path such as data.id or items[0].ref. Any failure, including
        /// a null root or a malformed path, returns null, the same as a missing field.
        /// </summary>
        string getJsonFieldValue(JToken root, string fieldName)
        {
            try
            {
                return root.SelectToken(fieldName)?.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        void logInfo(string text)
        {
            log(LogLevel.Info, text);
        }

        void logWarning(string text)
        {
            log(LogLevel.Warning, text);
        }

        void logError(string text)
        {
            log(LogLevel.Error, text);
        }

        /// <summary>
        /// Suppressed only when a config of this type exists with CanLogCommunication off; with no
        /// such config, messages are still written. The Trace entries in httpDownload bypass this
        /// check.
        /// </summary>
        void log(LogLevel logLevel, string text)
        {
            if (ConfigOfImpl != null && !ConfigOfImpl.CanLogCommunication)
            {
                return; // Logging is disabled
            }
            OzLogger.Log(this.LogSource, logLevel, text);
        }

        /// <summary>
        /// Builds a new dictionary rather than editing the input. Values are not encoded here: for
        /// URL-encoded bodies, convertToUrlParams encodes them later, and for JSON they go to
        /// OzSerialize.ConvertToJson as they are.
        /// </summary>
        protected virtual Dictionary<string, string> ReplaceKeywords(Dictionary<string, string> dataFields, OzMessage msg)
        {
            var fieldsRep = new Dictionary<string, string>(dataFields.Count);

            foreach (var kvp in dataFields)
            {
                var valRep = replacePhoneNumbers(kvp.Value, msg, CyneTraStrings.ReturnIt);
                valRep = OzDataField.ReplaceKeywords(valRep, msg, CyneTraStrings.ReturnIt);

                fieldsRep.Add(kvp.Key, valRep);
            }

            return fieldsRep;
        }

        /// <summary>
        /// Returns the text unchanged when neither placeholder occurs, so the addresses are not
        /// trimmed or formatted needlessly. Otherwise every occurrence of each placeholder becomes
        /// the trimmed address, reformatted by its own config setting and then passed through the
        /// encoder. For example, with ChangePlusSignToZeroZero, an originator of " +441234 " gives
        /// 00441234 if CyneTraStrings.isPhoneNumber accepts it.
        /// </summary>
        string replacePhoneNumbers(string text, OzMessage msg, Func<string, string> encoder)
        {
            if (!text.Contains("$originator") && 
                !text.Contains("$recipient"))
            {
                return text;
            }

            var repOrigChanged = text.Replace("$originator", encoder(FormatPhoneNumber(msg.FromAddress.Trim(), ConfigOfImpl.PhoneNumberManagementOriginator)));
            var repDestChanged = repOrigChanged.Replace("$recipient", encoder(FormatPhoneNumber(msg.ToAddress.Trim(), ConfigOfImpl.PhoneNumberManagementRecipient)));

            return repDestChanged;
        }

        /// <summary>
        /// Unknown modes throw, and submitSms catches that as a send error.
        /// </summary>
        protected string FormatPhoneNumber(string phoneNumber, OzPhoneNumberManagement phoneNumberManagement)
        {
            switch (phoneNumberManagement)
            {
                case OzPhoneNumberManagement.KeepOriginalAddress: return phoneNumber;
                case OzPhoneNumberManagement.ChangePlusSignToZeroZero: return formatPhoneNumber_ChangePlusSignToZeroZero(phoneNumber);
                case OzPhoneNumberManagement.ChangeZeroZeroToPlusSign: return formatPhoneNumber_ChangeZeroZeroToPlusSign(phoneNumber);
                case OzPhoneNumberManagement.RemoveInternationalPrefix: return formatPhoneNumber_RemoveInternationalPrefix(phoneNumber);
                default: throw new Exception("Unknown phone number management: " + OzA_NiceTypeName.Get(phoneNumberManagement));
            }
        }

        /// <summary>
        /// Each formatter leaves the text untouched unless CyneTraStrings.isPhoneNumber accepts it.
        /// Here +441234 becomes 00441234, and text without a leading plus is returned as is.
        /// </summary>
        string formatPhoneNumber_ChangePlusSignToZeroZero(string phoneNumber)
        {
            if (!CyneTraStrings.isPhoneNumber(phoneNumber))
            {
                return phoneNumber;
            }

            if (phoneNumber.Length > 0 && phoneNumber[0] == '+')
            {
                return "00" + phoneNumber.Substring(1);
            }

            return phoneNumber; // No change
        }

        /// <summary>
        /// 00441234 becomes +441234; a single leading zero, as in 0441234, is left alone.
        /// </summary>
        string formatPhoneNumber_ChangeZeroZeroToPlusSign(string phoneNumber)
        {
            if (!CyneTraStrings.isPhoneNumber(phoneNumber))
            {
                return phoneNumber;
            }

            if (phoneNumber.Length > 1 && phoneNumber[0] == '0' && phoneNumber[1] == '0')
            {
                return '+' + phoneNumber.Substring(2);
            }

            return phoneNumber; // No change
        }

        /// <summary>
        /// Strips either prefix form, so +441234 and 00441234 both become 441234. The plus sign is
        /// checked first.
        /// </summary>
        string formatPhoneNumber_RemoveInternationalPrefix(string phoneNumber)
        {
            if (!CyneTraStrings.isPhoneNumber(phoneNumber))
            {
                return phoneNumber;
            }

            if (phoneNumber.Length > 0 && phoneNumber[0] == '+')
            {
                return phoneNumber.Substring(1);
            }

            if (phoneNumber.Length > 1 && phoneNumber[0] == '0' && phoneNumber[1] == '0')
            {
                return phoneNumber.Substring(2);
            }

            return phoneNumber; // No change
        }

        /// <summary>
        /// Without a configured field name the reference is empty and nothing is looked up. A
        /// missing field only logs a warning and also yields an empty reference, so the send still
        /// counts as successful.
        /// </summary>
        protected virtual string ReadSubmitReference(OzHttpDownloadParams reqParams, JToken jsonRoot)
        {
            if (string.IsNullOrEmpty(ConfigOfImpl.SubmitReferenceFieldName)) return "";

            var submitReference = getJsonFieldValue(jsonRoot, ConfigOfImpl.SubmitReferenceFieldName);
            
            if (submitReference == null)
            {
                logWarning("Cannot determine submit reference from JSON response. Field does not exist in response: " + ConfigOfImpl.SubmitReferenceFieldName);
                return "";
            }

            return submitReference;
        }

        public OzP_HttpRestSMS()
        {
            init();
        }

        public OzP_HttpRestSMS(OzConf_P_HttpRestSMS conf)
            : base(conf, conf.Name)
        {
            init();
        }

        void init()
        {
        }

        /// <summary>
        /// submitSms yields only OK or Error, so every failed submit becomes Rejected, and Error is
        /// returned only for data that is not a delivery task. On success the out string carries
        /// the submit reference; otherwise it carries the error text.
        /// </summary>
        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            var task = data as OzMessageDeliveryTask;
            if (task != null)
            {
                // The submit is reported (OnSubmitSuccessful/OnSubmitFailed) on Successful and Rejected.
                return submitSms(task, out transferReferenceIDorErrorMessage) == OzProcResult.OK ? OzProcResult.Successful : OzProcResult.Rejected;
            }

            transferReferenceIDorErrorMessage = "Unsupported PDU format.";
            return OzProcResult.Error;
        }

        /// <summary>
        /// The steps run in this order: build the request, send it, optionally check the status,
        /// parse, optionally validate fields, read the reference. Each failure sets the message and
        /// logs it, and exceptions from building headers, the body or the URL, or from validation,
        /// land in the catch.
        /// </summary>
        OzProcResult submitSms(OzMessageDeliveryTask task, out string submitReferenceOrErrorMessage)
        {
            try
            {
                var reqParams = CreateDownloadParams(task.Message);

                if (!httpDownload(reqParams))
                {
                    submitReferenceOrErrorMessage = "HTTP request error occurred. " + reqParams.Error;
                    logError(submitReferenceOrErrorMessage);
                    return OzProcResult.Error;
                }

                // A non-success status is an error only when status code validation is on;
                // otherwise the body is still parsed and validated.
                if (ConfigOfImpl.StatusCodeValidationEnabled && !reqParams.IsSuccessResponseStatusCode)
                {
                    submitReferenceOrErrorMessage = "HTTP response status code indicates an error response.";
                    logError(submitReferenceOrErrorMessage);
                    return OzProcResult.Error;
                }

                var jsonRoot = DeserializeNJSON(reqParams.ResponseString);

                validateResponse_ThrowIfFailed(reqParams, jsonRoot);

                submitReferenceOrErrorMessage = ReadSubmitReference(reqParams, jsonRoot);

                return OzProcResult.OK;
            }
            catch (Exception ex)
            {
                submitReferenceOrErrorMessage = ex.Message;
                logError(submitReferenceOrErrorMessage);
                return OzProcResult.Error;
            }
        }

        /// <summary>
        /// The copy uses the default case-sensitive comparer, so only a key spelled exactly
        /// Content-Type suppresses the one derived from DataFormat.
        /// </summary>
        protected virtual Dictionary<string, string> GetHeaders()
        {
            var headers = CreateCopy(ConfigOfImpl.HttpHeaders);

            if (!headers.ContainsKey("Content-Type"))
            {
                headers.Add("Content-Type", getContentType());
            }

            return headers;
        }

        string getContentType()
        {
            switch (ConfigOfImpl.DataFormat)
            {
                case OzHttpContentType.Json: return "application/json";
                case OzHttpContentType.UrlEncoded: return "application/x-www-form-urlencoded";
                default:
                    var formatName = OzA_NiceTypeName.Get(ConfigOfImpl.DataFormat);
                    throw new NotSupportedException("HTTP Content-Type is not supported by HTTP REST SMS client: " + formatName);
            }
        }

        /// <summary>
        /// Headers are built before the body, so an unsupported DataFormat throws from
        /// getContentType first, unless Content-Type is configured, in which case getPostData
        /// throws instead.
        /// </summary>
        protected OzHttpDownloadParams CreateDownloadParams(OzMessage msg)
        {
            var headers = GetHeaders();
            var postData = getPostData(msg);

            var reqParams = createDownloadParams(headers, postData);

            return reqParams;
        }

        /// <summary>
        /// Only a null URL throws here; an empty one is passed on to OzHttpClient. The basic auth
        /// username and password go through CyneTraStrings.NullIfWhiteSpace, and the request is
        /// marked non-async.
        /// </summary>
        OzHttpDownloadParams createDownloadParams(Dictionary<string, string> reqHeaders, string postData)
        {
            var reqParams = new OzHttpDownloadParams()
            {
                RequestMethod = HTTPRequestMethod.POST,
                Url = ConfigOfImpl.SmsServiceUrl ?? throw new Exception("HTTP REST client is not configured properly. No SMS service URL was specified."),
                TimeoutInSec = ConfigOfImpl.RequestTimeoutInSec,
                HttpBasicUsername = CyneTraStrings.NullIfWhiteSpace(ConfigOfImpl.HttpBasicAuthUsername),
                HttpBasicPassword = CyneTraStrings.NullIfWhiteSpace(ConfigOfImpl.HttpBasicAuthPassword),
                ProxyConfig = GetProxyConfig(),
                DisableCertificateValidation = false,
                DisableExpect100Continue = true,
                DisableAttachOzekiHeaders = true,
                RequestHeaders = reqHeaders,
                PostData = postData,
                Async = false
            };

            return reqParams;
        }

        /// <summary>
        /// Carries both the proxy and the HTTPS client settings from this layer's config.
        /// </summary>
        protected OzConf_HttpClient GetProxyConfig()
        {
            var conf = new OzConf_HttpClient()
            {
                Proxy = ConfigOfImpl.Proxy,
                HttpsClient = ConfigOfImpl.HttpsClient
            };
            return conf;
        }
        
        /// <summary>
        /// The request is traced in both cases, and the response only after a successful download.
        /// These Trace entries go straight to OzLogger and ignore CanLogCommunication.
        /// </summary>
        bool httpDownload(OzHttpDownloadParams downParams)
        {
            if (!OzHttpClient.HttpDownload(downParams))
            {
                OzLogger.Log(LogSource, LogLevel.Trace, "-->", downParams.LogRequest);
                return false;
            }

            OzLogger.Log(LogSource, LogLevel.Trace, "-->", downParams.LogRequest);
            OzLogger.Log(LogSource, LogLevel.Trace, "<--", downParams.LogResponse);
            return true;
        }

        /// <summary>
        /// Returns an independent copy, or an empty dictionary for null, so callers can add or
        /// replace entries without touching the config.
        /// </summary>
        protected Dictionary<string, string> CreateCopy(Dictionary<string, string> dictionary)
        {
            if (dictionary == null)
                return new Dictionary<string, string>();

            return dictionary.ToDictionary(x => x.Key, x => x.Value);
        }
    }
}
