/*
 * Galrotro SMS protocol. It turns incoming callback parameters into SMS or delivery-report PDUs
 * and sends outgoing SMS as form-encoded POSTs to the configured API URL. Incoming requests are
 * dispatched on the type parameter. The parameter helpers throw OzGalrotroException carrying one
 * of the codes declared here, and ProcessRequest turns that into an errorcode/errormsg reply;
 * success is errorcode=0. A send builds parameters from the PDU, posts them with a 15-second
 * timeout, and parses the reply as a query string whose id becomes the transfer reference. Traffic
 * is logged only when communication logging is enabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name= "OzP_Galrotro", Namespace= "Ozeki")]
    class OzP_Galrotro : OzP
    {
        /// <summary>
        /// Values for the errorcode field of replies. Code 0 is used only by GetSuccessResponse.
        /// </summary>
        public const int ERR_CODE_NOT_INITIALIZED = 1;
        public const int ERR_CODE_UNEXPECTED_ERROR = 2;
        public const int ERR_CODE_UNKNOWN_PARAM_VALUE = 3;
        public const int ERR_CODE_MISSING_PARAM = 4;
        public const int ERR_CODE_WRONG_PARAM_TYPE = 5;

        public override bool IsSupportedDataTypeFromAbove(object data)
        {
            return (data is OzPDU_SMS); 
        }

        public override bool IsSupportedDataTypeFromBelow(object data)
        {
            return (data is OzPDUString);
        }

        public OzConf_P_Galrotro ConfigOfImpl
        {
            // Null if Config is of another type. The members below dereference it without a check.
            get { return Config as OzConf_P_Galrotro; }
        }

        public override string ToString()
        {
            return "Galrotro";
        }

        public string ProcessRequest(Dictionary<string, string> data)
        {
            try
            {
                // A missing type throws MISSING_PARAM (4), which is caught below and becomes an
                // error reply.
                string received_type = getParamStr(data, "type");

                switch (received_type)
                {
                    case "SMSMessage":
                        return receiveSms(data);

                    case "SMSDeliveryReport":
                        return receiveSmsDeliveryReport(data);

                    default:
                        // For example, type=Foo yields errorcode 3 with a message naming Foo.
                        return GetErrorResponse(ERR_CODE_UNKNOWN_PARAM_VALUE, "Unknown type parameter value: " + received_type);
                }
            }
            catch (OzGalrotroException exc)
            {
                return GetErrorResponse(exc.Code, exc.Message);
            }
            catch (Exception exc)
            {
                // Any other exception becomes code 2 with its message. The HTTP filter therefore
                // always gets a form-encoded reply instead of an exception.
                return GetErrorResponse(ERR_CODE_UNEXPECTED_ERROR, exc.Message);
            }
        }

        public void LogHttpTraffic(string prefix, string data)
        {
            // Logs at Trace level, and only when communication logging is enabled in the config.
            if (!ConfigOfImpl.CanLogCommunication)
                return;

            OzLogger.Log(this.LogSource, LogLevel.Trace, prefix, data, false, false);
        }

        private bool containsParam(Dictionary<string, string> data, string paramName)
        {
            return data.ContainsKey(paramName);
        }
        
        private string getParamStr(Dictionary<string, string> data, string paramName)
        {
            // Required lookup: a missing name throws MISSING_PARAM, while an empty value is
            // returned unchanged.
            string strVal;
            if (!data.TryGetValue(paramName, out strVal))
                throw new OzGalrotroException(ERR_CODE_MISSING_PARAM, "Missing parameter: " + paramName);

            return strVal;
        }

        private string getParamStr(Dictionary<string, string> data, string paramName, string defaultParamValue)
        {
            string strVal;
            // Optional lookup that returns the given default only when the name is absent.
            if (!data.TryGetValue(paramName, out strVal))
                return defaultParamValue;

            return strVal;
        }

        private int getParamInt(Dictionary<string, string> data, string paramName)
        {
            string strVal = getParamStr(data, paramName);

            int loVal;
            // For example, "12" gives 12, while "1.5", "" or text throws WRONG_PARAM_TYPE (5).
            if (!int.TryParse(strVal, out loVal))
                throw new OzGalrotroException(ERR_CODE_WRONG_PARAM_TYPE, "Parameter is not an integer: " + paramName);

            return loVal;
        }

        private byte[] getParamBytes(Dictionary<string, string> data, string paramName)
        {
            string strVal = getParamStr(data, paramName);

            // The value is treated as hex text and converted to bytes.
            return CyneTraStrings.FromHexStringFast(strVal);
        }

        private DateTime getParamDateTime(Dictionary<string, string> data, string paramName)
        {
            string strVal = getParamStr(data, paramName);

            try
            {                
                // Needs exactly yyyyMMddHHmmss: four year digits, then two digits each for month,
                // day, hour, minute and second. A null provider means the current culture. Any
                // parse failure becomes WRONG_PARAM_TYPE.
                return DateTime.ParseExact(strVal, "yyyyMMddHHmmss", null);
            }
            catch (Exception)
            {
                throw new OzGalrotroException(ERR_CODE_WRONG_PARAM_TYPE, "Parameter is not a timestamp: " + paramName);
            }
        }

        private string receiveSms(Dictionary<string, string> data)
        {
            // Required fields are read first, so a missing id, timestamp, src or dst aborts before
            // any PDU is built or raised.
            string idStr = getParamStr(data, "id");
            DateTime timestamp = getParamDateTime(data, "timestamp");
            string src = getParamStr(data, "src");
            string dst = getParamStr(data, "dst");
            
            var pdu = new OzPDU_SMS();

            pdu.NiceOriginator = src;
            pdu.NiceRecipient = dst;
            pdu.NiceSentTime = timestamp;
            pdu.NiceReceivedTime = OzDateTime.Now;

            // Starts with no UDH. setupUdh or setupUdhIeiMultipartRef set the flag when they add
            // header data.
            pdu.FirstOctet.TP_UDHI.Value = OzSMSA_TP_UDHI.UDHIType.UDH_NotPresent;

            pdu.TP_MR.StringValue = idStr;
            
            // Order matters. The DCS must be set before setupUd copies its charset. The udh
            // parameter must be decoded before the concatenation step checks for an existing
            // element.
            setupDcs(pdu, data);

            setupUdh(pdu, data);

            setupUdhIeiMultipartRef(pdu, data);

            setupUd(pdu, data);

            setupPid(pdu, data);

            // The PDU is raised only after every field was set. A failure above returns an error
            // reply instead.
            CallOnDataReceived(pdu);

            return GetSuccessResponse();
        }

        private void setupDcs(OzPDU_SMS pdu, Dictionary<string, string> data)
        {
            // A text parameter forces the UCS2 charset and dcs is ignored. Otherwise dcs is
            // required and becomes the whole DCS byte; the cast truncates, so 260 becomes 4.
            if (containsParam(data, "text"))
            {
                pdu.TP_DCS.CharSet.Value = OzSMSA_Charset.CharsetType.GSM_UCS2_16bit;
                return;
            }

            int dcs = getParamInt(data, "dcs");

            pdu.TP_DCS.Value = (byte)dcs;
        }

        private void setupUdh(OzPDU_SMS pdu, Dictionary<string, string> data)
        {
            if (!containsParam(data, "udh"))
                return;

            byte[] udhData = getParamBytes(data, "udh");

            // Marks the UDH as present and decodes the bytes into the PDU's header elements.
            pdu.FirstOctet.TP_UDHI.Value = OzSMSA_TP_UDHI.UDHIType.UDH_Present;
            pdu.TP_UD.Udh.DecodeUDHBytesWithUDHL(udhData);
        }

        private void setupUd(OzPDU_SMS pdu, Dictionary<string, string> data)
        {
            // The payload charset follows the DCS set earlier, which is why setupDcs must run
            // first.
            pdu.TP_UD.Charset = pdu.TP_DCS.CharSet;

            if (containsParam(data, "text"))
            {
                string text = getParamStr(data, "text");

                pdu.TP_UD.Payload = text;
                return;
            }

            // Without text, udb is required. Its hex bytes are turned into the payload string.
            byte[] bytesData = getParamBytes(data, "udb");

            pdu.TP_UD.Payload = CyneTraStrings.ByteArrayToString(bytesData);
        }

        private void setupUdhIeiMultipartRef(OzPDU_SMS pdu, Dictionary<string, string> data)
        {
            // Skipped when mss is absent or when the udh parameter already supplied a
            // concatenation element, so an explicit header wins over mss, mts and mrn.
            if (!containsParam(data, "mss"))
                return;

            if (pdu.TP_UD.Udh.HasAttr(typeof(OzUDHE_Concatenated_8_bit)))
                return;

            if (pdu.TP_UD.Udh.HasAttr(typeof(OzUDHE_Concatenated_16_bit)))
                return;

            int mss = getParamInt(data, "mss");
            int mts = getParamInt(data, "mts");
            int mrn = getParamInt(data, "mrn");

            OzUDHE_Concatenated udhe;
            // The reference size follows mrn: 200 gives an 8-bit reference and 300 a 16-bit one.
            // Values above 65535 are truncated by the ushort cast.
            if (mrn < 256)
                udhe = new OzUDHE_Concatenated_8_bit((byte)mrn);
            else
                udhe = new OzUDHE_Concatenated_16_bit((ushort)mrn);
            // Part count and sequence number are cast to bytes, so values above 255 wrap.
            udhe.TotalNumberOfParts = (byte)mts;
            udhe.SequenceNumber = (byte)mss;

            pdu.FirstOctet.TP_UDHI.Value = OzSMSA_TP_UDHI.UDHIType.UDH_Present;
            pdu.TP_UD.Udh.AddAttr<OzUDHE_Concatenated>(udhe);
        }

        private void setupUdhIeiApplicationPortAddressing(OzPDU_SMS pdu, Dictionary<string, string> data)
        {
            if (!containsParam(data, "srcport"))
                return;

            if (!containsParam(data, "dstport"))
                return;

            if (pdu.TP_UD.Udh.HasAttr(typeof(OzUDHE_ApplicationPort)))
                return;

            int srcPort = getParamInt(data, "srcport");
            int dstPort = getParamInt(data, "dstport");

            var udhe = new OzUDHE_ApplicationPort(srcPort, dstPort);
            
            pdu.FirstOctet.TP_UDHI.Value = OzSMSA_TP_UDHI.UDHIType.UDH_Present;
            pdu.TP_UD.Udh.AddAttr<OzUDHE_ApplicationPort>(udhe);
        }

        private void setupPid(OzPDU_SMS pdu, Dictionary<string, string> data)
        {
            // PID is optional. When present, it is cast to a byte like dcs.
            if (!containsParam(data, "pid"))
                return;

            int pid = getParamInt(data, "pid");

            pdu.TP_PID.Value = (byte)pid;
        }

        private string receiveSmsDeliveryReport(Dictionary<string, string> data)
        {
            // id and finaldate are required. The id becomes the message reference and finaldate
            // the service centre timestamp.
            string idStr = getParamStr(data, "id");
            DateTime finalDate = getParamDateTime(data, "finaldate");
            
            var pdu = new OzPDU_SMS_MO_DELIVERY_REPORT();
            
            pdu.TP_MR.StringValue = idStr;

            pdu.TP_SCTS.Value = finalDate;
            
            // setupSt, setupDt and setupUd each read state again, so a missing or non-numeric
            // state fails at setupSt before anything else is set.
            setupSt(pdu, data);

            setupDt(pdu, data);

            setupUd(pdu, data);

            CallOnDataReceived(pdu);

            return GetSuccessResponse();
        }

        private void setupSt(OzPDU_SMS_MO_DELIVERY_REPORT pdu, Dictionary<string, string> data)
        {
            int state = getParamInt(data, "state");

            // Maps the provider state to three outcomes: 4 is delivered; 0, 1, 5 and 6 are
            // pending; 2, 3, 7, 8 and 9 are not delivered. Any other value throws
            // UNKNOWN_PARAM_VALUE.
            switch (state)
            {
                case 0: // Not available
                case 1: // In progress
                case 5: // No answer
                case 6: // No answer
                    pdu.TP_ST.Value = OzDeliveryReport.DeliveryStatusType.Pending;
                    break;

                case 4: // Delivered
                    pdu.TP_ST.Value = OzDeliveryReport.DeliveryStatusType.Delivered;
                    break;

                case 2: // Expired
                case 3: // Delivery failed
                case 7: // Withdrawn
                case 8: // Deleted
                case 9: // Deleted due to withdrawal
                    pdu.TP_ST.Value = OzDeliveryReport.DeliveryStatusType.NotDelivered;
                    break;


                default:
                    throw new OzGalrotroException(ERR_CODE_UNKNOWN_PARAM_VALUE, "Unknown state value: " + state.ToString());
            }
        }

        private void setupDt(OzPDU_SMS_MO_DELIVERY_REPORT pdu, Dictionary<string, string> data)
        {
            // Process Time is only for Success

            int state = getParamInt(data, "state");
            // Only state 4 sets the discharge time. It reuses finaldate, so it equals TP_SCTS.
            if (state != 4)
                return;

            DateTime processTime = getParamDateTime(data, "finaldate");

            pdu.TP_DT.Value = processTime;
        }

        private void setupUd(OzPDU_SMS_MO_DELIVERY_REPORT pdu, Dictionary<string, string> data)
        {
            int state = getParamInt(data, "state");
            string stateStr = getStateStr(state);

            // statuserrorcode is required even on success. With state 3, code 7 and no errormsg,
            // the text becomes "Delivery failed. No error description. Status error code: 7".
            int errorCode = getParamInt(data, "statuserrorcode");
            
            if (errorCode != 0)
            {
                string errorMsg = getParamStr(data, "errormsg", "No error description.");

                stateStr += ". " + errorMsg + " Status error code: " + errorCode.ToString();
            }

            // The report text is always marked as UCS2.
            pdu.TP_UD.Charset.Value = OzSMSA_Charset.CharsetType.GSM_UCS2_16bit;
            pdu.TP_UD.Payload = stateStr;
        }

        private string getStateStr(int state)
        {
            switch (state)
            {
                case  0: return "Not available";
                case  1: return "In progress";
                case  2: return "Expired";
                case  3: return "Delivery failed";
                case  4: return "Delivered";
                case  5: return "No answer";
                case  6: return "No answer";
                case  7: return "Withdrawn";
                case  8: return "Deleted";
                case  9: return "Deleted due to withdrawal";
                // Unknown states fall back to the number itself, although setupSt has already
                // rejected them by this point.
                default: return state.ToString();
            }
        }
        
        public static string GetSuccessResponse()
        {
            return "errorcode=0";
        }
        
        public static string GetErrorResponse(int code, string msg)
        {
            // Builds errorcode=<code>&errormsg=<msg> with names and values URL-encoded. This is
            // the same shape that processSendResponse parses from the API.
            var respParams = new Dictionary<string, string>();

            respParams["errorcode"] = code.ToString();
            respParams["errormsg"] = msg;

            return urlEncode(respParams);
        }

        protected override OzProcResult PerformSendData(object data, out string transferReferenceIdOrErrorMessage)
        {
            var pdu = data as OzPDU_SMS;
            // A null or non-SMS input returns Error directly, bypassing the mapping below.
            if (pdu == null)
            {
                transferReferenceIdOrErrorMessage = "Unsupported PDU format.";
                return OzProcResult.Error;
            }

            // The submit is reported (OnSubmitSuccessful/OnSubmitFailed) on Successful and Rejected.
            return send(pdu, out transferReferenceIdOrErrorMessage) == OzProcResult.Success ? OzProcResult.Successful : OzProcResult.Rejected;
        }

        private OzProcResult send(OzPDU_SMS pdu, out string transferReferenceIdOrErrorMessage)
        {
            // Each failure point returns Error with a message: transport failure, a non-200
            // status, an unparsable reply, or an error code or missing field in the reply.
            Dictionary<string, string> smsParams = createSmsParams(pdu);

            string postData = urlEncode(smsParams);

            OzHttpDownloadParams downParams = createDownloadParams(postData);

            if (!httpDownload(downParams))
            {
                transferReferenceIdOrErrorMessage = "HTTP request error occurred. " + downParams.Error;
                OzLogger.Log(LogSource, LogLevel.ERROR, transferReferenceIdOrErrorMessage);
                return OzProcResult.Error;
            }

            if (downParams.ResponseStatusCode != System.Net.HttpStatusCode.OK)
            {
                transferReferenceIdOrErrorMessage = getHttpErrorMessage(downParams);
                return OzProcResult.Error;
            }

            Dictionary<string, string> respParams;
            if (!tryParseQueryString(downParams.ResponseString, out respParams))
            {
                transferReferenceIdOrErrorMessage = "Could not parse response. Response: " + downParams.ResponseString;
                return OzProcResult.Error;
            }

            try
            {
                // Throws for a missing or non-numeric errorcode or a missing id. The raw reply is
                // appended to that message.
                return processSendResponse(respParams, out transferReferenceIdOrErrorMessage);
            }
            catch (OzGalrotroException exc)
            {
                transferReferenceIdOrErrorMessage = exc.Message + " Response: " + downParams.ResponseString;
                return OzProcResult.Error;
            }
        }

        private OzProcResult processSendResponse(Dictionary<string, string> resp, out string transferReferenceIdOrErrorMessage)
        {
            // errorcode=0&id=abc gives Success with reference abc. A nonzero code returns errormsg
            // plus the code, and id is then not read.
            int asyncStatusCode = getParamInt(resp, "errorcode");

            if (asyncStatusCode != 0)
            {
                string errorMsg = getParamStr(resp, "errormsg", "No error description.");

                transferReferenceIdOrErrorMessage = errorMsg + " Error code: " + asyncStatusCode.ToString();
                return OzProcResult.Error;
            }

            transferReferenceIdOrErrorMessage = getParamStr(resp, "id");
            return OzProcResult.Success;
        }

        private Dictionary<string, string> createSmsParams(OzPDU_SMS pdu)
        {
            var smsParams = new Dictionary<string, string>();

            // Credentials are sent in the POST body together with the message fields.
            smsParams.Add("username", ConfigOfImpl.Username);
            smsParams.Add("password", ConfigOfImpl.Password);

            smsParams.Add("src", formatAddress(pdu.TP_OA));
            smsParams.Add("dst", formatAddress(pdu.TP_DA));

            // text is sent for GSM 7-bit and UCS2, dcs for binary or UCS2, udh when a header
            // exists, and udb as hex for binary. A UCS2 message therefore sends both text and dcs.
            if (isGsmOrUcs2(pdu.TP_DCS.CharSet))
                smsParams.Add("text", pdu.TP_UD.PayloadOriginalUnencoded);

            if (pdu.IsBinaryOrUCS2())
                smsParams.Add("dcs", pdu.TP_DCS.Value.ToString());

            if (pdu.UdhPresent)
                smsParams.Add("udh", pdu.UdhHexString);

            if (pdu.IsBinary())
                smsParams.Add("udb", CyneTraStrings.ToHexString(pdu.TP_UD.Payload));

            // srr is added only when delivery reports are enabled in the config.
            if (ConfigOfImpl.RequestDeliveryReport)
                smsParams.Add("srr", "3");

            return smsParams;
        }

        private OzHttpDownloadParams createDownloadParams(string postData)
        {
            OzHttpDownloadParams downParams = new OzHttpDownloadParams()
            {
                RequestMethod = HTTPRequestMethod.POST,
                Url = ConfigOfImpl.ApiUrl,
                TimeoutInSec = 15,
                PostData = postData
            };

            return downParams;
        }

        private string getHttpErrorMessage(OzHttpDownloadParams downParams)
        {
            // Uses the enum name, for example "HTTP response Unauthorized.".
            string errorPrefix = "HTTP response " + downParams.ResponseStatusCode.ToString() + ".";

            if (downParams.ResponseStatusCode == System.Net.HttpStatusCode.Unauthorized)
                return errorPrefix + " Wrong username or password.";

            if (downParams.ResponseStatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                return errorPrefix + " The Galrotro's system cannot receive the message or the partner sends too many SMS at the same time. The number of SMS that can be sent in parallel can be adjucted, the default value is 1.";

            return errorPrefix;
        }

        private string formatAddress(OzSMSA_Address addr)
        {
            // International numbers get a leading plus sign, so address 123 becomes +123. Other
            // numbers are sent as stored.
            if (addr.TON.Value == OzSMSA_TON.TonName.International)
                return "+" + addr.Address;

            return addr.Address;
        }

        private bool isGsmOrUcs2(OzSMSA_Charset charset)
        {
            if (charset.Value == OzSMSA_Charset.CharsetType.GSM_7bit)
                return true;

            if (charset.Value == OzSMSA_Charset.CharsetType.GSM_UCS2_16bit)
                return true;

            return false;
        }

        private static string urlEncode(Dictionary<string, string> dict)
        {
            var coll = dict.Select(kvp => OzHttpUtility.UrlEncode(kvp.Key) + "=" + OzHttpUtility.UrlEncode(kvp.Value));
            return String.Join("&", coll);
        }

        private bool httpDownload(OzHttpDownloadParams downParams)
        {
            // On failure only the request is logged. On success both request and response are
            // logged.
            if (!OzHttpClient.HttpDownload(downParams))
            {
                if (ConfigOfImpl.CanLogCommunication)
                    OzLogger.Log(LogSource, LogLevel.Trace, "-->", downParams.LogRequest, false, false);

                return false;
            }

            if (ConfigOfImpl.CanLogCommunication)
            {
                OzLogger.Log(LogSource, LogLevel.Trace, "-->", downParams.LogRequest, false, false);
                OzLogger.Log(LogSource, LogLevel.Trace, "<--", downParams.LogResponse, false, false);
            }

            return true;
        }

        private bool tryParseQueryString(string query, out Dictionary<string, string> dict)
        {
            try
            {
                NameValueCollection coll = OzHttpUtility.ParseQueryString(query, System.Text.Encoding.UTF8);
                // Same parsing as the filter's: repeated names are joined with commas, and any
                // exception reports failure with a null dictionary.
                dict = coll.AllKeys.ToDictionary(k => k, k => coll[k]);
                return true;
            }
            catch (Exception)
            {
                dict = null;
                return false;
            }
        }

        public OzP_Galrotro()
        {
        }

        /// <summary>
        /// The name passed to the base class includes the config name, so config sms1 gives
        /// "P:Galrotro (sms1)".
        /// </summary>
        public OzP_Galrotro(OzConf_P_Galrotro conf)
            : base(conf, "P:Galrotro (" + conf.Name + ")")
        {
        }
    }
}
