/*
 * Sends SMS traffic from the protocol stack to a remote web server as HTTP requests.
 * PerformSendData sorts each PDU into a message submit, a submit report or a delivery report. For
 * each kind it picks a URL template and an optional body template from the config; Submit fills in
 * the PDU's keyword values; HttpRequest performs the call and turns the outcome into OzProcResult
 * plus an error text. Connecting makes no network contact: it starts a polling schedule on the
 * module thread and reports Connected at once, and disconnecting removes the schedule.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{

    public class OzP_HttpSMS : OzP, IOzNetworkServiceAuthentication
    {

        /// <summary>
        /// Created lazily by the Auth getter on first access.
        /// </summary>
        public OzNetworkServiceAuthentication _auth;

        /// <summary>
        /// Handle returned by Schedule in startPolling; stopPolling passes it back to Unschedule.
        /// </summary>
        OzHeartBeatEntry pollingHeartBeat;
        /// <summary>
        /// With no configured method and a non-empty body, POST is used. Basic-auth credentials go
        /// through NullIfWhiteSpace. Transport failure returns P.Error. A non-success status code
        /// returns the response body passed through CyneTraStrings.Substring with a limit of 256.
        /// Communication is logged only after the download succeeds. On success the out text is
        /// empty; no reference is read from the reply.
        /// </summary>
        OzProcResult HttpRequest(string url, string postData, OzPDU_SMS pdu, out string submitReferenceOrErrorMessage)
        {
            var method = ConfigOfImpl.HTTPRequestMethod;
            if (method == OzWebRequestMethod.None && !string.IsNullOrEmpty(postData))
                method = OzWebRequestMethod.Post;

            var P = new OzHttpDownloadParams();
            P.Url = url;
            P.RequestMethod = method.ToHTTPRequestMethod();
            P.HttpBasicUsername = ConfigOfImpl.HttpBasicAuthUsername.NullIfWhiteSpace();
            P.HttpBasicPassword = ConfigOfImpl.HttpBasicAuthPassword.NullIfWhiteSpace();
            P.RequestHeaders = getRequestHeaders();
            P.PostData = postData;
            P.ProxyConfig = getProxyConfig();
            P.TimeoutInSec = ConfigOfImpl.RequestTimeout;

            if (!OzHttpClient.HttpDownload(P))
            {
                submitReferenceOrErrorMessage = P.Error;
                return OzProcResult.Error;
            }

            if (ConfigOfImpl.CanLogCommunication)
                OzLogger.Log(LogSource, LogLevel.Info, P.Log);

            if (!P.IsSuccessResponseStatusCode)
            {
                submitReferenceOrErrorMessage = CyneTraStrings.Substring(P.ResponseString, 256);
                return OzProcResult.Error;
            }

            submitReferenceOrErrorMessage = "";
            return OzProcResult.OK;
        }

        /// <summary>
        /// Any configured Content-Type header is removed before the configured or default one is
        /// added, because Dictionary.Add throws on a duplicate key.
        /// </summary>
        Dictionary<string, string> getRequestHeaders()
        {
            var headers = ConfigOfImpl.RequestHeaders;
            headers.Remove("Content-Type");
            string contentType = ConfigOfImpl.POSTContentType.ReplaceIfWhiteSpace("application/x-www-form-urlencoded");
            headers.Add("Content-Type", contentType);
            return headers;
        }

        OzConf_HttpClient getProxyConfig()
        {
            return new OzConf_HttpClient()
            {
                Proxy = ConfigOfImpl.Proxy,
                HttpsClient = ConfigOfImpl.HttpsClient,
            };
        }


        /// <summary>
        /// Only these three PDU kinds are handled. Any other OzPDU_SMS accepted from above ends
        /// here as an "Unsupported PDU format" error.
        /// </summary>
        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            var mo_submit = data as OzPDU_SMS_MO_SUBMIT;
            if (mo_submit != null)
            {
                return submitSMStoRemote(mo_submit, out transferReferenceIDorErrorMessage);
            }

            var mo_submitReport = data as OzPDU_SMS_MO_SUBMIT_REPORT;
            if (mo_submitReport != null)
            {
                return submitSubmitReportToRemote(mo_submitReport, out transferReferenceIDorErrorMessage);
            }

            var mo_deliveryReport = data as OzPDU_SMS_MO_DELIVERY_REPORT;
            if (mo_deliveryReport != null)
            {
                return submitDeliveryReportToRemote(mo_deliveryReport, out transferReferenceIDorErrorMessage);
            }

            transferReferenceIDorErrorMessage = "Unsupported PDU format";
            return OzProcResult.Error;
        }

        /// <summary>
        /// An empty URL template for the message's encoding fails here, before any keyword
        /// replacement.
        /// </summary>
        OzProcResult submitSMStoRemote(OzPDU_SMS_MO_SUBMIT sms, out string transferReferenceIDorErrorMessage)
        {
            string templateUrl, templateData;
            bool urlEncode;
            getTemplateUrl(sms, out templateUrl, out templateData, out urlEncode);
            if (string.IsNullOrEmpty(templateUrl))
            {
                transferReferenceIDorErrorMessage = "This HTTP client is not configured properly. No submit URL was specified";
                return OzProcResult.Error;
            }
            return Submit(templateUrl, templateData, urlEncode, sms, out transferReferenceIDorErrorMessage);
        }

        /// <summary>
        /// Binary PDUs always use the binary templates. UCS2 text uses the Unicode templates but
        /// falls back to the GSM7 set as a whole (URL, body and encoding flag together) when the
        /// Unicode URL is empty. All other text uses GSM7.
        /// </summary>
        void getTemplateUrl(OzPDU_SMS_MO_SUBMIT pdu, out string templateUrl, out string templateData, out bool urlEncode)
        {
            if (pdu.IsBinary())
            {
                templateUrl = ConfigOfImpl.URL_Forward_Binary;
                templateData = ConfigOfImpl.Body_Forward_Binary;
                urlEncode = ConfigOfImpl.UrlEncode_Body_Forward_Binary;
                return;
            }
            if (pdu.IsUCS2())
            {
                templateUrl = ConfigOfImpl.URL_Forward_Text_Unicode;
                templateData = ConfigOfImpl.Body_Forward_Text_Unicode;
                urlEncode = ConfigOfImpl.UrlEncode_Body_Forward_Text_Unicode;
                if (string.IsNullOrEmpty(templateUrl))
                {
                    templateUrl = ConfigOfImpl.URL_Forward_Text_Gsm7;
                    templateData = ConfigOfImpl.Body_Forward_Text_Gsm7;
                    urlEncode = ConfigOfImpl.UrlEncode_Body_Forward_Text_Gsm7;
                }
                return;
            }

            templateUrl = ConfigOfImpl.URL_Forward_Text_Gsm7;
            templateData = ConfigOfImpl.Body_Forward_Text_Gsm7;
            urlEncode = ConfigOfImpl.UrlEncode_Body_Forward_Text_Gsm7;
        }

        /// <summary>
        /// Reporting must be enabled, and URL_Report_Submitted must be set even when the status
        /// will route to the error URL. Delivered goes to URL_Report_Submitted; every other status
        /// needs URL_Report_Error. Reports send no body template.
        /// </summary>
        OzProcResult submitSubmitReportToRemote(OzPDU_SMS_MO_SUBMIT_REPORT sms, out string transferReferenceIDorErrorMessage)
        {
            if (!ConfigOfImpl.EnabledStatusReporting)
            {
                transferReferenceIDorErrorMessage = "This HTTP client is not configured to do SMS submit report forwarding to remote HTTP servers";
                return OzProcResult.Error;
            }

            if (string.IsNullOrEmpty(ConfigOfImpl.URL_Report_Submitted))
            {
                transferReferenceIDorErrorMessage = "This HTTP client is not configured properly. No submit URL was specified";
                return OzProcResult.Error;
            }
            if (sms.TP_ST.GetEnumValue() == OzDeliveryReport.DeliveryStatusType.Delivered)
            {
                return Submit(ConfigOfImpl.URL_Report_Submitted, null, true, sms, out transferReferenceIDorErrorMessage);
            }

            if (string.IsNullOrEmpty(ConfigOfImpl.URL_Report_Error))
            {
                transferReferenceIDorErrorMessage = "This HTTP client is not configured properly. No error URL was specified";
                return OzProcResult.Error;
            }
            return Submit(ConfigOfImpl.URL_Report_Error, null, true, sms, out transferReferenceIDorErrorMessage);
        }

        /// <summary>
        /// Uses the same rules as the submit report, with URL_Report_Delivered for the Delivered
        /// status.
        /// </summary>
        OzProcResult submitDeliveryReportToRemote(OzPDU_SMS_MO_DELIVERY_REPORT sms, out string transferReferenceIDorErrorMessage)
        {
            if (!ConfigOfImpl.EnabledStatusReporting)
            {
                transferReferenceIDorErrorMessage = "This HTTP client is not configured to do SMS delivery report forwarding to remote HTTP servers";
                return OzProcResult.Error;
            }

            if (string.IsNullOrEmpty(ConfigOfImpl.URL_Report_Delivered))
            {
                transferReferenceIDorErrorMessage = "This HTTP client is not configured properly. No submit URL was specified";
                return OzProcResult.Error;
            }
            if (sms.TP_ST.GetEnumValue() == OzDeliveryReport.DeliveryStatusType.Delivered)
            {
                return Submit(ConfigOfImpl.URL_Report_Delivered, null, true, sms, out transferReferenceIDorErrorMessage);
            }

            if (string.IsNullOrEmpty(ConfigOfImpl.URL_Report_Error))
            {
                transferReferenceIDorErrorMessage = "This HTTP client is not configured properly. No error URL was specified";
                return OzProcResult.Error;
            }
            return Submit(ConfigOfImpl.URL_Report_Error, null, true, sms, out transferReferenceIDorErrorMessage);
        }

        /// <summary>
        /// Keyword values in the URL are always URL-encoded. In the body they are encoded only when
        /// urlencode is set and a body template exists. Report calls pass a null template with
        /// urlencode true, so they take the unencoded branch.
        /// </summary>
        OzProcResult Submit(string urlTemplate, string dataTemplate, bool urlencode, OzPDU_SMS pdu,
            out string submitReferenceOrErrorMessage)
        {
            string url = OzDataField.ReplaceKeywords(urlTemplate,
                pdu, value => value.UrlEncode());

            string data = "";
            if (urlencode && !string.IsNullOrEmpty(dataTemplate))
                data = OzDataField.ReplaceKeywords(dataTemplate,
                    pdu, value => value.UrlEncode());
            else
                data = OzDataField.ReplaceKeywords(dataTemplate,
                    pdu, value => value.ReturnIt());

            return HttpRequest(url, data, pdu, out submitReferenceOrErrorMessage);
        }


        public override string ProtocolName
        {
            get { return "SMPP"; }
        }

        /// <summary>
        /// Accepts every OzPDU_SMS, although PerformSendData completes only three subtypes.
        /// </summary>
        public override bool IsSupportedDataTypeFromAbove(object data)
        {
            return data is OzPDU_SMS;
        }

        public override bool IsSupportedDataTypeFromBelow(object data)
        {
            return data is OzPDU;
        }

        public OzNetworkServiceAuthentication Auth
        {
            get { return _auth ?? (_auth = new OzNetworkServiceAuthentication()); }
        }

        public override string ToString()
        {
            return "Http SMS";
        }


        /// <summary>
        /// Null when Config is not an OzConf_P_HttpSMS; PollSend checks for this.
        /// </summary>
        public OzConf_P_HttpSMS ConfigOfImpl
        {
            get { return this.Config as OzConf_P_HttpSMS; }
        }

        #region module based instructions

        public override bool UseThread
        {
            get { return true; }
        }

        /// <summary>
        /// Null if myThread is not an OzThreadModule, in which case startPolling and stopPolling
        /// would throw.
        /// </summary>
        OzThreadModule myThreadAsThreadModule
        {
            get { return (this.myThread) as OzThreadModule; }
        }

        /// <summary>
        /// Schedules PollSend on the module thread, using ConfigOfImpl.PollingInterval seconds as
        /// the timespan.
        /// </summary>
        void startPolling()
        {
            pollingHeartBeat = myThreadAsThreadModule.Schedule("OzP_HttpSMS/startPolling",
                PollSend, TimeSpan.FromSeconds(ConfigOfImpl.PollingInterval));
        }

        void stopPolling()
        {
            myThreadAsThreadModule.Unschedule(pollingHeartBeat);
        }

        /// <summary>
        /// Returns immediately when there is no HTTP SMS config.
        /// </summary>
        void PollSend()
        {
            if (ConfigOfImpl == null)
            {
                return;
            }

            if (ConfigOfImpl.EnablePolling)
            {
            }
        }

        #endregion

        #region implementation of OzProtocol

        /// <summary>
        /// Schedules polling and raises the connected event, then returns Connected without
        /// contacting the server.
        /// </summary>
        protected override OzConnectionState PerformConnect()
        {
            this.startPolling();
            this.CallOnConnected();
            return OzConnectionState.Connected;
        }

        /// <summary>
        /// Only removes the polling schedule; there is no open connection to close.
        /// </summary>
        protected override void PerformDisconnect()
        {
            this.stopPolling();
        }

        #endregion

        public OzP_HttpSMS()
        {
            init();
        }

        /// <summary>
        /// Passes the config and its Name to the base class.
        /// </summary>
        public OzP_HttpSMS(OzConf_P_HttpSMS conf)
            : base(conf, conf.Name)
        {
            init();
        }

        void init()
        {
        }
    }
}
