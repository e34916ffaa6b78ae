/*
 * Sends each outgoing SMS as one HTTP GET or POST request built from a configured URL template,
 * and configures itself from a settings table. OnConfigure must run first. It splits the text and
 * binary URL templates into address and query parts, and loads the method, proxy, authentication,
 * encoding, TLS and response-keyword settings into fields. OnSubmit then picks a template, has
 * SetParameters substitute the $-placeholders with message values and SetMD5 replace a $md5(...)
 * placeholder with a hash, sends the request, logs the exchange, and judges success from the
 * status code and optional response keywords. OnInit creates MyError, which OnConfigure and
 * OnSubmit report through.
 */
#region

using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Resources;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ozConnectionAPI;
using CyneTra;

#endregion

namespace garviNiaClient
{
    /// <summary>
    /// Derived classes can override ProcessHttpClientResponse to interpret a response body once the
    /// request has already counted as sent and accepted.
    /// </summary>
    public class Main : OzConnectionEventsImpl
    {
        /// <summary>
        /// Full TargetURL value as configured; in this class it is read only by OnGetNiceName for
        /// the display name.
        /// </summary>
        protected string TargetUrl;
        protected string TargetUrlbin;
        /// <summary>
        /// Query part of TargetURL parsed into a table by FromUnparsedParams, while OnSubmit works
        /// from the raw TargetUrlParams string.
        /// </summary>
        protected ozHashtable OzHashTargetUrlParams;
        protected ozHashtable OzHashTargetUrlbinParams;
        /// <summary>
        /// TargetURL split at its first '?'. The part before becomes the request address and the
        /// part after is the placeholder template that SetParameters fills in.
        /// </summary>
        protected string TargetUrlBase;
        protected string TargetUrlParams;
        /// <summary>
        /// Same split for TargetURLBIN, used for encoded messages unless the long-text case in
        /// OnSubmit redirects them to the text template.
        /// </summary>
        protected string TargetUrlBinBase;
        protected string TargetUrlBinParams;
        /// <summary>
        /// Stored lower-case by OnConfigure; any value other than "post" sends the filled template
        /// as a GET query string.
        /// </summary>
        protected string RequestMethod;
        protected string PostDataContentType;
        protected string Proxy;
        protected int ProxyPort;
        protected string ProxyUser;
        protected string ProxyPassword;
        /// <summary>
        /// Lower-case "basic" or "digest" selects the authentication in OnSubmit; an empty value,
        /// which is also what "None" becomes, sends none.
        /// </summary>
        protected string HttpAuthorizationMethod;
        protected string HttpAuthorizationUser;
        protected string HttpAuthorizationPassword;
        protected string UserAgent;
        protected string EncodingCharset;
        protected bool UseCert;
        protected string CertFile;
        /// <summary>
        /// Encoding resolved from EncodingCharset and used by UrlEnc for every encoded placeholder
        /// value; it falls back to UTF-8 when the name cannot be resolved.
        /// </summary>
        protected System.Text.Encoding EncodingSelected;
        protected bool CbMultipartAsBin;
        protected bool CbUnicodeAsBin;
        /// <summary>
        /// When set, an encoded message that also carries Udtext is sent through the text template,
        /// with its text in $messagedataprep, instead of through the binary template.
        /// </summary>
        protected bool CbMultipartGsm7BitAsText;
        /// <summary>
        /// With noUrlEncoding set, UrlEnc skips percent-encoding and either passes values through
        /// or, when useXmlEncoding is also set, XML-escapes them.
        /// </summary>
        private bool noUrlEncoding;
        /// <summary>
        /// Counter substituted for $seqno. It starts at 0 per instance and advances by one on every
        /// submit.
        /// </summary>
        private ulong seqNo;
        private bool useXmlEncoding;
        private bool useHttpV10;
        private ozCertificateAccepterPolicy certAccepter;

        /// <summary>
        /// Choice read from the cbSslProtocols setting; SetSslProtocol maps it to a
        /// SecurityProtocolType.
        /// </summary>
        private enum SslProtocolVersion
        {
            Default,
            Ssl3,
            Tls10,
            Tls11,
            Tls12
        }

        /// <summary>
        /// Password for CertFile; an empty string means the certificate is loaded without a
        /// password.
        /// </summary>
        private string clientCertPass = "";
        private SslProtocolVersion SslProtocol;
        private OzDriverHttpClientConfigForm configForm;
        protected OzError MyError;
        protected bool CbSegment = true;

        protected bool CbTextAsBin = true;

        /// <summary>
        /// Semicolon-separated keywords. When non-empty, at least one must appear in the response
        /// body (case-insensitive) or the submit fails, and respFailed is then not checked at all.
        /// </summary>
        private string respSuccess = "";
        /// <summary>
        /// Semicolon-separated keywords checked only when respSuccess is empty; any match in the
        /// response body marks the submit as failed.
        /// </summary>
        private string respFailed = "";
        /// <summary>
        /// Seconds, replaced from the SubmitTimeout setting, which must be greater than 3.
        /// </summary>
        private int submitTimeOut = 20;

        public Main()
        {
            // The handler is added to the process-wide ServicePointManager, so it applies to every
            // HTTPS request in the process, and each new instance adds one more copy. It accepts a
            // server certificate only when there are no chain, name or availability errors.
            ServicePointManager.ServerCertificateValidationCallback +=
                delegate(
                    object sender,
                    X509Certificate certificate,
                    X509Chain chain,
                    SslPolicyErrors errors)
                {
                    return errors == SslPolicyErrors.None;
                };
        }

        /// <summary>
        /// Returns 0 when the request got status 200 or 202 and the keyword checks passed, 1 on
        /// other failures, or SmsServer.SubmitTimeoutAct on a timeout; on failure errorCode is 4601
        /// and errorMessage says why. A 0 result is then handed to ProcessHttpClientResponse, whose
        /// return value becomes the final result.
        /// </summary>
        public override int OnSubmit(OzConnectionSMS env, ref int errorCode, ref string errorMessage)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;

            string responseData = "";
            string targetReqUrl;
            var requestParams = new StringBuilder();
            // Set only once GetResponse returns, so the finally block reads a response body only
            // when a response object exists.
            bool plausiblePostSent = false;
            bool replaceLongTextSymbols = false;

            // Example: with CbMultipartGsm7BitAsText on, an encoded message with non-empty Udtext
            // goes through the text template. An encoded message with empty Udtext still uses the
            // binary one.
            if (CbMultipartGsm7BitAsText && env.Udtext.Length > 0 && env.Encoded)
            {
                replaceLongTextSymbols = true;
            }

            if (env.Encoded && !replaceLongTextSymbols)
            {
                targetReqUrl = TargetUrlBinBase;
                requestParams.Append(TargetUrlBinParams);
            }
            else
            {
                targetReqUrl = TargetUrlBase;
                requestParams.Append(TargetUrlParams);
            }

            // Placeholders are filled before SetMD5 runs, so a $md5(...) argument list hashes the
            // already substituted values, such as the recipient number, rather than the
            // placeholder names.
            SetParameters(ref requestParams, env, replaceLongTextSymbols);            
            SetMD5(ref requestParams);

            var dataSentInPost = "";
            int ret_val = -1;

            try
            {

                string targetBaseurl = targetReqUrl;

                // SetSslProtocol changes a process-wide setting, so it runs only for HTTPS targets
                // and before the request object is created.
                if (targetBaseurl.ToLowerInvariant().StartsWith("https:"))
                {
                    SetSslProtocol();
                }

                if (RequestMethod.ToLower() == "post")
                {
                    request = (HttpWebRequest)WebRequest.Create(targetBaseurl);


                    // HTTP/1.0 has no chunked transfer encoding, so chunking is turned off along
                    // with it.
                    if (this.useHttpV10 == true)
                    {
                        request.ProtocolVersion = HttpVersion.Version10;
                        request.SendChunked = false;
                    }

                    request.Method = RequestMethod.ToUpper();
                    request.ContentType = PostDataContentType;
                    request.ContentLength = requestParams.Length;
                    request.KeepAlive = false;
                    var requestStream = request.GetRequestStream();
                    var bytes = CyneTra.CyneTraStrings.StringToByteArray(requestParams.ToString());
                    requestStream.Write(bytes, 0, bytes.Length);
                    requestStream.Close();
                    // Kept so the finally block can log the POST body. It stays empty for GET,
                    // where the values travel in the URL.
                    dataSentInPost = requestParams.ToString();
                }
                else
                {
                    request = (HttpWebRequest)WebRequest.Create(targetBaseurl + "?" + requestParams);


                    if (this.useHttpV10 == true)
                    {
                        request.ProtocolVersion = HttpVersion.Version10;
                        request.SendChunked = false;
                    }

                    request.Method = RequestMethod.ToUpper();
                    request.KeepAlive = false;
                    request.ContentType = PostDataContentType;
                }

                // Basic writes the Authorization header directly. Digest registers credentials for
                // this URI so the framework can answer the server's challenge.
                if (HttpAuthorizationMethod.ToLower() == "basic")
                {
                    SetBasicAuthHeader(request);
                }
                else if (HttpAuthorizationMethod.ToLower() == "digest")
                {
                    var digestCache = new CredentialCache();
                    digestCache.Add(request.RequestUri, "Digest", new NetworkCredential(HttpAuthorizationUser, HttpAuthorizationPassword));
                    request.Credentials = digestCache;
                }

                request.Timeout = submitTimeOut * 1000;

                if (targetBaseurl.ToLowerInvariant().StartsWith("https:"))
                {
                    try
                    {
                        // A certificate that cannot be loaded is reported as 4607, and the request
                        // goes on without a client certificate.
                        if(UseCert == true)
                        {
                          X509Certificate2 certificate = null;
                          if (this.clientCertPass == "")
                          {
                            certificate = new X509Certificate2(CertFile);
                          }
                          else
                          {
                            certificate = new X509Certificate2(CertFile, this.clientCertPass);

                          }
                          request.ClientCertificates.Add(certificate);
                        }

                    }
                    catch (Exception e)
                    {
                        MyError.Report(4607, e.Message);
                    }
                }

                request.Timeout = SmsServer.SubmitTimeout * 1000;
                request.UserAgent = UserAgent;

                // Local addresses bypass the proxy, and ProxyUser and ProxyPassword are attached
                // even when they are empty.
                if (!string.IsNullOrEmpty(Proxy))
                {
                    var cred = new NetworkCredential(ProxyUser, ProxyPassword);
                    var wproxy = new WebProxy(Proxy, ProxyPort) { BypassProxyOnLocal = true, Credentials = cred };
                    request.Proxy = wproxy;
                }

                // By default the framework throws a WebException with ProtocolError for statuses
                // such as 404 or 500 instead of returning here.
                response = (HttpWebResponse)request.GetResponse();
                plausiblePostSent = true;
                // Only 200 and 202 count as sent; any other status that gets here, such as 201 or
                // 204, gives 1.
                ret_val = (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Accepted) ? 0 : 1;
            }
            catch (WebException webEx)
            {
                // Every branch sets errorCode 4601. Only a timeout returns
                // SmsServer.SubmitTimeoutAct; the rest return 1.
                switch (webEx.Status)
                {
                    case WebExceptionStatus.Timeout:
                        errorCode = 4601;
                        errorMessage = "ERROR " + 4601 + ": HTTP request timeout. [" + TargetUrlBase + "?" + requestParams + "]";
                        ret_val = SmsServer.SubmitTimeoutAct;
                        break;
                    case WebExceptionStatus.ConnectFailure:  
                        errorCode = 4601;
                        errorMessage = "ERROR " + 4601 + ": HTTP request error: Cannot connect to server.";
                        ret_val = 1;
                        break;
                    // A ProtocolError leaves response null, so no body is read and
                    // ProcessHttpClientResponse is not called.
                    case WebExceptionStatus.ProtocolError:
                        errorCode = 4601;
                        errorMessage = "ERROR " + 4601 + ": HTTP request error: " + webEx.Message;
                        ret_val = 1;
                        break;
                    case WebExceptionStatus.RequestCanceled:
                        errorCode = 4601;
                        errorMessage = "ERROR " + 4601 + ": HTTP request was canceled.";
                        ret_val = 1;
                        break;
                    default:
                        errorCode = 4601;
                        errorMessage = "ERROR " + 4601 + ": HTTP request exception." + webEx.Message;
                        ret_val = 1;
                        break;
                }
            }
            catch (Exception exc)
            {
                if (exc is TimeoutException)
                {
                    errorCode = 4601;
                    errorMessage = "ERROR " + 4601 + ": Request Timeout.";
                    ret_val = SmsServer.SubmitTimeoutAct;
                }
                else
                {
                    errorCode = 4601;
                    errorMessage = "ERROR " + 4601 + ": Exception." + exc.Message;
                    ret_val = 1;
                }
            }
            finally
            {
                // Logging and keyword checks run whether or not the request succeeded. An
                // exception in here becomes error 4601 without changing ret_val.
                try
                {
                    var sb = new StringBuilder();

                    // A null request means the failure came before WebRequest.Create, so there is
                    // nothing to log.
                    if (request != null)
                    {
                        if (SmsServer.CanLogMsgs || SmsServer.CanLogComm)
                        {
                            MyError.Report(4608,"URL", targetReqUrl);
                        }

                        if (SmsServer.CanLogComm)
                        {
                            sb.Remove(0, sb.Length);
                            sb.Append(request.Method + " " + request.RequestUri.PathAndQuery + " HTTP/" + request.ProtocolVersion + Environment.NewLine);
                            var headerText = request.Headers.ToString();
                            // The Authorization value is masked as *** in the logged headers so
                            // that Basic credentials are not written to the log.
                            var authHeader = request.Headers["Authorization"];
                            if (!string.IsNullOrEmpty(authHeader))
                            {
                                headerText = headerText.Replace(authHeader, "***");
                            }
                            sb.Append(headerText);
                            SmsServer.Logwriter.Log("-> ", sb.ToString()); //Request header of outgoing message

                            sb.Remove(0, sb.Length);
                            if (dataSentInPost != "")
                            {
                                sb.Append(Environment.NewLine + dataSentInPost);
                            }

                            if (sb.Length > 0)
                            {
                                SmsServer.Logwriter.Log("-> ", sb.ToString()); //Request body of outgoing message, if applicable
                            }
                        }

                        // The body is read only after a response arrived, which keeps response
                        // non-null here.
                        if (plausiblePostSent)
                        {
                            using (var strm = new StreamReader(response.GetResponseStream()))
                            {
                                responseData = strm.ReadToEnd();
                            }

                            if (SmsServer.CanLogMsgs || SmsServer.CanLogComm)
                            {
                                MyError.Report(4609, "URL", targetReqUrl);
                            }

                            if (SmsServer.CanLogComm)
                            {
                                sb.Remove(0, sb.Length);
                                sb.Append("HTTP/" + response.ProtocolVersion + " " + (int)response.StatusCode + " " + response.StatusDescription + Environment.NewLine);
                                sb.Append(response.Headers.ToString());
                                SmsServer.Logwriter.Log("<- ", sb.ToString()); //Response header of incoming message

                                sb.Remove(0, sb.Length);
                                if (responseData != "")
                                {
                                    sb.Append(responseData);
                                    SmsServer.Logwriter.Log("<- ", sb.ToString()); //Response body of incoming message
                                }
                            }

                            // Example: respSuccess "OK;QUEUED" with body "Status: queued" passes
                            // because "queued" matches case-insensitively. A body "ERR" sets
                            // ret_val to 1 even after a 200 status.
                            if (respSuccess.Length > 0)
                            {
                                bool foundaok = false;
                                string[] respsplit = respSuccess.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                // A value made only of semicolons splits into nothing, and the
                                // check is skipped.
                                if (respsplit.Length != 0)
                                {
                                    foreach (string arespsplit in respsplit)
                                    {
                                        if (responseData.IndexOf(arespsplit, StringComparison.InvariantCultureIgnoreCase) >= 0)
                                        {
                                            foundaok = true;
                                            break;
                                        }
                                    }
                                    if (!foundaok)
                                    {
                                        errorCode = 4601;
                                        errorMessage = "ERROR " + 4601 +
                                                           ": Delivery success indication keyword ('" +
                                                           respSuccess + "') was not found in HTTP response: " +
                                                           responseData;
                                        ret_val = 1;
                                    }
                                }
                            }
                            else
                            {
                                // Example: respFailed "ERR;FAIL" with body "fail: no credit" sets
                                // ret_val to 1. Every keyword is checked, and each match writes
                                // the same message.
                                if (respFailed.Length > 0)
                                {
                                    foreach (var respsplit in respFailed.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                                    {
                                        if (responseData.IndexOf(respsplit, StringComparison.InvariantCultureIgnoreCase) >= 0)
                                        {
                                            errorCode = 4601;
                                            errorMessage = "ERROR " + 4601 +
                                                               ": Delivery failure indication keyword ('" + respFailed +
                                                               "') was found in HTTP response: " + responseData;
                                            ret_val = 1;
                                        }
                                    }
                                }
                            }
                        }

                        // Any message set by the catch blocks or keyword checks is written to the
                        // log once here.
                        if (errorMessage != "" && SmsServer.CanLogMsgs)
                        {
                            SmsServer.Logwriter.Log(errorMessage);
                        }

                        sb.Remove(0, sb.Length);
                    }
                }
                catch (Exception ex)
                {
                    errorMessage = MyError.Report(4601, "MSG", ex.Message);
                    errorCode = 4601;
                }
            }

            // The hook runs only after a 200 or 202 response that passed the keyword checks, so
            // response and responseData are both set.
            if (ret_val == 0)
            {
                ret_val = ProcessHttpClientResponse(env, response, responseData, ref errorCode, ref errorMessage);
            }

            return ret_val;
        }


        /// <summary>
        /// The default hook accepts every response. An override can read responsedata and return
        /// nonzero, with its own error, to turn a sent request into a failure.
        /// </summary>
        virtual protected int ProcessHttpClientResponse(OzConnectionSMS sms, HttpWebResponse response, string responsedata, ref int errorCode, ref string errorMessage)
        {
            return 0;
        }

        /// <summary>
        /// Creates the config form on the first call and returns the same instance afterwards.
        /// </summary>
        public override Form OnGetConfigformControl()
        {
            return configForm ?? (configForm = new OzDriverHttpClientConfigForm());
        }

        public override string OnGetConfigFormControlName()
        {
            return "garviNiaClient.ozDriverHTTPClient_ConfigForm";
        }

        /// <summary>
        /// Reads every setting through OzValueValidator, which is given the error builder and a
        /// default for each, then stores the results in the fields OnSubmit reads. It must run
        /// before the first submit.
        /// </summary>
        public override void OnConfigure(ozHashtable settings, StringBuilder error)
        {
            //Targeturl
            var prop = OzValueValidator.CheckValue(SmsServer.Logwriter, "TargetURL", settings, null,
                "http://server.sms.com/send.cgi?receiver=$recipient&sender=$originator&msg=$messagedata&id=$messageid", false, true, false,
                OzValueValidator.ValueCheckUrl, false, error);
            string s = prop.GetStringParamValue;
            if (s.IndexOf('?') < 0)
                s = s + "?";
            var splitparams = s.Split("?".ToCharArray(), 2);

            TargetUrlBase = splitparams[0];
            TargetUrlParams = splitparams[1];
            OzHashTargetUrlParams = new ozHashtable();
            OzHashTargetUrlParams.FromUnparsedParams(splitparams[1]);

            TargetUrl = prop.GetStringParamValue;

            //Targeturlbin
            var proptargeturlbin = OzValueValidator.CheckValue(SmsServer.Logwriter,
                "TargetURLBIN", settings, null,
                "http://server.sms.com/send.cgi?receiver=$recipient&sender=$originator&udh=$udhHEX&ud=$udHEX&dcs=$dcsHEX&PID=$pidHEX", false, true, false,
                OzValueValidator.ValueCheckUrl, false, error);
            // Same split for the binary template used when env.Encoded is set.
            string pstargeturlbin = proptargeturlbin.GetStringParamValue;
            if (pstargeturlbin.IndexOf('?') < 0)
                pstargeturlbin = pstargeturlbin + "?";
            var splitparamspstargeturlbin = pstargeturlbin.Split("?".ToCharArray(), 2);

            TargetUrlBinBase = splitparamspstargeturlbin[0];
            TargetUrlBinParams = splitparamspstargeturlbin[1];
            OzHashTargetUrlbinParams = new ozHashtable();
            OzHashTargetUrlbinParams.FromUnparsedParams(splitparamspstargeturlbin[1]);

            TargetUrlbin = proptargeturlbin.GetStringParamValue;

            //RequestMethod
            var validValuesMethod = new ArrayList { "Get", "Post" };
            prop = OzValueValidator.CheckValue(SmsServer.Logwriter,
                "RequestMethod", settings, validValuesMethod, "Get", false, false, false,
                OzValueValidator.ValueCheckGeneral, false, error);
            // Lower-cased so OnSubmit's comparison with "post" matches the setting value "Post".
            RequestMethod = prop.GetStringParamValue.ToLower();

            //PostDataContentType
            prop = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter,
                "PostDataContentType", settings, "application/x-www-form-urlencoded", error);
            PostDataContentType = prop.GetStringParamValue;

            //Proxy
            prop = OzValueValidator.CheckValue(SmsServer.Logwriter,
                "Proxy", settings, null, "", true, true, false,
                OzValueValidator.ValueCheckGeneral, false, error);
            Proxy = prop.GetStringParamValue;

            //ProxyPort
            var validValuesProxyPort = new ArrayList { 0, 65535 }; //min, max
            // The port must lie between 0 and 65535; the default is 8080.
            prop = OzValueValidator.CheckValue(SmsServer.Logwriter,
                "ProxyPort", settings, validValuesProxyPort, 8080, true, true, false,
                OzValueValidator.ValueCheckBypassInt32MinMax, true, error);
            ProxyPort = prop.GetInt32ParamValue;

            //Proxyuser
            prop = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter,
                "ProxyUser", settings, "", error);
            ProxyUser = prop.GetStringParamValue;

            //ProxyPassword
            prop = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter,
                "ProxyPassword", settings, "", error);
            ProxyPassword = prop.GetStringParamValue;

            //HttpAuthorizationMethod
            var validhttpauthorizationMethod = new ArrayList { "", "Basic", "Digest" };
            prop = OzValueValidator.CheckValue(SmsServer.Logwriter,
                "HTTPAuthorizationMethod", settings, validhttpauthorizationMethod, "", true, false, false,
                OzValueValidator.ValueCheckGeneral, false, error);
            // A stored "None" becomes empty, which OnSubmit treats as no authentication.
            HttpAuthorizationMethod = prop.GetStringParamValue.ToLower().Replace("none", "");

            //HttpAuthorizationUser
            prop = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter,
                "HTTPAuthorizationUser", settings, "", error);
            HttpAuthorizationUser = prop.GetStringParamValue;

            //HttpAuthorizationPassword
            prop = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter,
                "HTTPAuthorizationPassword", settings, "", error);
            HttpAuthorizationPassword = prop.GetStringParamValue;

            //UserAgent
            prop = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter,
                "UserAgent", settings,
                SmsServer.ProductName + "/" + SmsServer.ProductVersion + " (+" + SmsServer.ProductUrl + ")",
                error);
            UserAgent = prop.GetStringParamValue;

            //respSuccess
            prop = OzValueValidator.CheckValue(SmsServer.Logwriter,
                "RespSuccess", settings, null, "", true, false, false,
                OzValueValidator.ValueCheckGeneral, false, error);
            respSuccess = prop.GetStringParamValue;

            //respFailed
            prop = OzValueValidator.CheckValue(SmsServer.Logwriter,
                "RespFailed", settings, null, "", true, false, false,
                OzValueValidator.ValueCheckGeneral, false, error);
            respFailed = prop.GetStringParamValue;

            //PollInterval
            var validValuesPollInterval = new ArrayList { 0 }; // > min.
            OzValueValidator.CheckValue(SmsServer.Logwriter,
                "PollInterval", settings, validValuesPollInterval, 2, false, false, false,
                OzValueValidator.ValueCheckBypassInt32Greater, true, error);

            //eDeliveryReports
            SmsServer.DeliveryReportRequest = false;

            //EncodingCharset
            var validValuesCharset = CyneTraStrings.CharsetNames(CyneTraStrings.CharsetInfo.WithUtf8);
            // The allowed charset names, UTF-8 included, are sorted before validation.
            validValuesCharset.Sort();
            prop = OzValueValidator.CheckValue(SmsServer.Logwriter,
                "EncodingCharset", settings, validValuesCharset, "utf-8", true, false, false,
                OzValueValidator.ValueCheckGeneral, false, error);
            EncodingCharset = prop.GetStringParamValue;

            try
            {
                // If the framework cannot resolve the name, UTF-8 is used. A failure for "utf8" is
                // not reported; any other name is reported as 4602.
                EncodingSelected = System.Text.Encoding.GetEncoding(EncodingCharset);
            }
            catch
            {
                if (EncodingCharset != "utf8")
                {
                    MyError.Report(4602, "ENCNAME", EncodingCharset);
                }
                EncodingSelected = Encoding.UTF8;
            }

            //cbTextAsBin
            prop = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter,
                "cbTextAsBin", settings, error);
            CbTextAsBin = prop.GetBoolParamValue;

            //cbMultipartAsBin
            prop = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter,
                "cbMultipartAsBin", settings, error);
            CbMultipartAsBin = prop.GetBoolParamValue;

            //cbUnicodeAsBin
            prop = OzValueValidator.CheckValueOnOffOn(SmsServer.Logwriter,
                "cbUnicodeAsBin", settings, error);
            CbUnicodeAsBin = prop.GetBoolParamValue;

            //cbSegment
            prop = OzValueValidator.CheckValueOnOffOn(SmsServer.Logwriter,
                "cbSegment", settings, error);
            CbSegment = prop.GetBoolParamValue;

            //UseCert
            prop = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter,
                "UseCert", settings, error);
            UseCert = prop.GetBoolParamValue;

            //noUrlEncoding
            prop = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter,
                "noURLEncoding", settings, error);
            noUrlEncoding = prop.GetBoolParamValue;

            prop = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter,
                "useXMLEncoding", settings, error);
            useXmlEncoding = prop.GetBoolParamValue;

            //CertFile
            prop = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter,
                "CertFile", settings, @"C:\mycert.cer", error);
            CertFile = prop.GetStringParamValue;

            //CertPassword
            prop = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter,
                "PasswordCert", settings, "", error);
            clientCertPass = prop.GetStringParamValue;
            
            //cbSslProtocols
            var validValuesSslProtocols = new ArrayList { "Default", "SSL 3.0", "TLS 1.0", "TLS 1.1", "TLS 1.2" };
            prop = OzValueValidator.CheckValue(SmsServer.Logwriter,
                "cbSslProtocols", settings, validValuesSslProtocols, "Default", true, false, false,
                OzValueValidator.ValueCheckGeneral, false, error);
            // Unrecognised text maps to Default in StringToSslProtocolEnum.
            SslProtocol = StringToSslProtocolEnum(prop.GetStringParamValue);

            //Submittimeout
            var validValuesTimeout = new ArrayList { 3 }; // > min.
            // The timeout must be greater than 3 seconds; the default is 20.
            prop = OzValueValidator.CheckValue(SmsServer.Logwriter,
                "SubmitTimeout", settings, validValuesTimeout, 20, true, false, false,
                OzValueValidator.ValueCheckBypassInt32Greater, true, error);
            submitTimeOut = prop.GetInt32ParamValue;

            prop = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter,
                "cbUseHTTP10", settings, error);
            useHttpV10 = prop.GetBoolParamValue;


        }

        /// <summary>
        /// The comparison is case-insensitive, and any value not listed maps to Default.
        /// </summary>
        private SslProtocolVersion StringToSslProtocolEnum(string sslProtocolString)
        {
            switch (sslProtocolString.ToLower())
            {
                case "default":
                    return SslProtocolVersion.Default;
                case "ssl 3.0":
                    return SslProtocolVersion.Ssl3;
                case "tls 1.0":
                    return SslProtocolVersion.Tls10;
                case "tls 1.1":
                    return SslProtocolVersion.Tls11;
                case "tls 1.2":
                    return SslProtocolVersion.Tls12;
                default:
                    return SslProtocolVersion.Default;
            }
        }

        /// <summary>
        /// Sets the process-wide ServicePointManager.SecurityProtocol, so it affects every
        /// connection created afterwards in the process, not only this one. Default leaves the
        /// choice to the system.
        /// </summary>
        private void SetSslProtocol()
        {
            switch (SslProtocol)
            {
                case SslProtocolVersion.Default:
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                    break;
                case SslProtocolVersion.Ssl3:
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3;
                    break;
                case SslProtocolVersion.Tls10:
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
                    break;
                case SslProtocolVersion.Tls11:
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11;
                    break;
                case SslProtocolVersion.Tls12:
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    break;
            }
        }

        /// <summary>
        /// Must run before OnConfigure or OnSubmit, which report through MyError. MyError is
        /// created only when SmsServer is already set.
        /// </summary>
        public override void OnInit()
        {
            Description.ServiceProviderConnectionName = "HTTP Client Connection";
            Description.ServiceProviderConnectionDescription =
                "The HTTP client protocol can be used to connect your PC directly to the Short Message Service Center (SMSC) for sending SMS messages over the Internet. For each outgoing message an HTTP GET or HTTP POST request is used. Text and binary SMS message types are supported";

            Description.ServiceProviderProtocol = "HTTPClient";
            Description.ServiceProviderConnectionIcon80X56 = "httpclient.gif";
            Description.Page = "IP SMS connections (SMS)";
            Description.LicenceName = "HTC";
            Description.Order = 10;

            if (SmsServer != null)
            {
                MyError = new OzError(SmsServer.Logwriter);
            }
        }

        public override string OnGetNiceName()
        {
            return SmsServer.NiceName + " at " + TargetUrl;
        }

        /// <summary>
        /// These four answers come straight from the checkbox settings read in OnConfigure.
        /// </summary>
        public override bool SendSegmented()
        {
            return CbSegment;
        }

        public override bool SendTextAsBinary()
        {
            return CbTextAsBin;
        }

        public override bool SendMultipartTextAsBinary()
        {
            return CbMultipartAsBin;
        }

        public override bool SendUnicodeTextAsBinary()
        {
            return CbUnicodeAsBin;
        }


        #region

        /// <summary>
        /// Three modes: percent-encode in the chosen encoding (the default), pass values through
        /// unchanged with noUrlEncoding, or XML-escape them with noUrlEncoding and useXmlEncoding
        /// both set.
        /// </summary>
        private string UrlEnc(string data, System.Text.Encoding enc)
        {

            if (noUrlEncoding == false)
            {

                return CyneTra.CyneTraStrings.UrlEncode(data, enc);
            }
            else
            {
                if (useXmlEncoding == false)
                {
                    return data;
                }
                else
                {
                    return CyneTraXml.XmlEncode(data);
                }
            }

        }

        /// <summary>
        /// Example: user "u" and password "p" give the Encoding.Default bytes of "u:p", which
        /// Base64-encode to "dTpw", so the header is "Basic dTpw".
        /// </summary>
        protected void SetBasicAuthHeader(WebRequest req)
        {
            string authInfo = HttpAuthorizationUser + ":" + HttpAuthorizationPassword;
            authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
            req.Headers["Authorization"] = "Basic " + authInfo;
        }

        /// <summary>
        /// Finds the first $md5(...) placeholder, whose argument list ends at the first ')'.
        /// Example: "$md5(abc, def)" has fields "abc" and "def", trimmed and joined as "abcdef".
        /// Every copy of that exact placeholder text is replaced with the hash, while differently
        /// written $md5(...) placeholders stay as they are. On an exception the error is reported
        /// as 4606 and the template is left unchanged.
        /// </summary>
        private void SetMD5(ref StringBuilder sb)
        {
            try
            {
                var regexp = new Regex(@"\$[Mm][Dd]5\((.*?)\)");

                string str = sb.ToString();
                Match match = regexp.Match(str);

                if (!match.Success)
                {
                    return;
                }

                string placeholder = match.Groups[0].ToString();
                string[] fields = match.Groups[1].ToString().Split(new char[] { ',' });

                var onestring = string.Empty;
                for (int i = 0; i < fields.Length; i++)
                {
                    fields[i] = fields[i].Trim();
                    onestring += fields[i];
                }

                string md5Hash = CalculateMD5Hash(onestring);

                sb.Replace(placeholder, md5Hash);
            }
            catch (Exception e)
            {
                MyError.Report(4606, "MSG", e.Message);
            }
        }

        /// <summary>
        /// Order matters because StringBuilder.Replace matches any substring. Longer names such as
        /// $recipientraw, $messagedataprep, $messagedatahex and $dcshex are replaced before
        /// $recipient, $messagedata and $dcs, which would otherwise consume their start. Raw and
        /// $ud/$udh hex values go in without UrlEnc; the rest pass through UrlEnc.
        /// </summary>
        private void SetParameters(ref StringBuilder requestParams, OzConnectionSMS env, bool longTextWithUdh)
        {
            requestParams.Replace("$recipientraw", env.Receiver);
            requestParams.Replace("$originatorraw", env.Sender);
            requestParams.Replace("$callbackidraw", env.CallbackId);
            requestParams.Replace("$recipient", UrlEnc(env.Receiver, EncodingSelected));
            requestParams.Replace("$originator", UrlEnc(env.Sender, EncodingSelected));
            requestParams.Replace("$callbackid", UrlEnc(env.CallbackId, EncodingSelected));
            if (longTextWithUdh)
            {
                var messageData = env.Udtext;

                // Only code page 28592 gets these letter swaps, applied to the long-text string
                // before it is encoded.
                if (EncodingSelected.CodePage == 28592)
                {
                    messageData = messageData.Replace('à', 'á');
                    messageData = messageData.Replace('ì', 'í');
                    messageData = messageData.Replace('ò', 'ó');
                    messageData = messageData.Replace('ù', 'ú');
                    messageData = messageData.Replace('Å', 'Á');
                    messageData = messageData.Replace('Ì', 'Í');
                }
           
                requestParams.Replace("$messagedataprep", UrlEnc(messageData, EncodingSelected));
            }
            else
            {
                requestParams.Replace("$messagedataprep", UrlEnc(env.MessageData, EncodingSelected));
            }

            requestParams.Replace("$messagedataraw", env.MessageData);
            requestParams.Replace("$messagedatahex", UrlEnc(CyneTra.CyneTraStrings.ToHexString(env.MessageData), EncodingSelected));
            requestParams.Replace("$messagedatawidehex", UrlEnc(CyneTra.CyneTraStrings.ToWideHexString(env.MessageData), EncodingSelected));
            requestParams.Replace("$messagedata", UrlEnc(env.MessageData, EncodingSelected));
            requestParams.Replace("$messagetype", UrlEnc(env.MessageType, EncodingSelected));
            requestParams.Replace("$messageid", UrlEnc(env.MessageId, EncodingSelected));
            // The post-increment writes the current value and advances the counter once per call,
            // even when the template has no $seqno.
            requestParams.Replace("$seqno", (seqNo++).ToString());
            requestParams.Replace("$username", UrlEnc(env.Username, EncodingSelected));
            requestParams.Replace("$password", UrlEnc(env.Userpassword, EncodingSelected));

            // Lower-case and upper-case placeholder names receive the same hex text.
            requestParams.Replace("$udhex", CyneTra.CyneTraStrings.ToHexString(env.Ud));
            requestParams.Replace("$udHEX", CyneTra.CyneTraStrings.ToHexString(env.Ud));
            requestParams.Replace("$udhhex", CyneTra.CyneTraStrings.ToHexString(env.Udh));
            requestParams.Replace("$udhHEX", CyneTra.CyneTraStrings.ToHexString(env.Udh));
            requestParams.Replace("$udhudhex", CyneTra.CyneTraStrings.ToHexString(env.UdhPlusUd));
            requestParams.Replace("$udhudHEX", CyneTra.CyneTraStrings.ToHexString(env.UdhPlusUd));

            // $udl, $dcs, $pid and the relative first-delivery values pass the number's decimal
            // text to ToHexString before encoding.
            var udlHex = CyneTra.CyneTraStrings.ToHexString(env.Udl.ToString());
            requestParams.Replace("$udl", UrlEnc(udlHex, EncodingSelected));

            var dcsHex = CyneTra.CyneTraStrings.ToHexString(env.Dcs.ToString());
            requestParams.Replace("$dcshex", UrlEnc(dcsHex, EncodingSelected));
            requestParams.Replace("$dcsHEX", UrlEnc(dcsHex, EncodingSelected));

            var dcsDec = env.Dcs.ToString();
            requestParams.Replace("$dcsdec", UrlEnc(dcsDec, EncodingSelected));
            requestParams.Replace("$dcsDEC", UrlEnc(dcsDec, EncodingSelected));

            var dcsParam = CyneTra.CyneTraStrings.ToHexString(env.Dcs.ToString());
            requestParams.Replace("$dcs", UrlEnc(dcsParam, EncodingSelected));

            var pidHex = CyneTra.CyneTraStrings.ToHexString(env.Pid.ToString());
            requestParams.Replace("$pidhex", UrlEnc(pidHex, EncodingSelected));
            requestParams.Replace("$pidHEX", UrlEnc(pidHex, EncodingSelected));

            var pidDec = env.Pid.ToString();
            requestParams.Replace("$piddec", UrlEnc(pidDec, EncodingSelected));
            requestParams.Replace("$pidDEC", UrlEnc(pidDec, EncodingSelected));

            var tpdrreqInt = env.Deliveryreportrequest ? "1" : "0";
            requestParams.Replace("$tpdrreqint", UrlEnc(tpdrreqInt, EncodingSelected));
            requestParams.Replace("$tpdrreqINT", UrlEnc(tpdrreqInt, EncodingSelected));

            string tpdrreqBool = env.Deliveryreportrequest ? "true" : "false";
            requestParams.Replace("$tpdrreqbool", UrlEnc(tpdrreqBool, EncodingSelected));
            requestParams.Replace("$tpdrreqBOOL", UrlEnc(tpdrreqBool, EncodingSelected));

            string tpmmsInt = env.Tpmms ? "1" : "0";
            requestParams.Replace("$tpmmsint", UrlEnc(tpmmsInt, EncodingSelected));
            requestParams.Replace("$tpmmsINT", UrlEnc(tpmmsInt, EncodingSelected));

            string tpmmsBool = env.Tpmms ? "true" : "false";
            requestParams.Replace("$tpmmsbool", UrlEnc(tpmmsBool, EncodingSelected));
            requestParams.Replace("$tpmmsBOOL", UrlEnc(tpmmsBool, EncodingSelected));

            string tprpInt = env.Tprp ? "1" : "0";
            requestParams.Replace("$tprpint", UrlEnc(tprpInt, EncodingSelected));
            requestParams.Replace("$tprpINT", UrlEnc(tprpInt, EncodingSelected));

            string tprpBool = env.Tprp ? "true" : "false";
            requestParams.Replace("$tprpbool", UrlEnc(tprpBool, EncodingSelected));
            requestParams.Replace("$tprpBOOL", UrlEnc(tprpBool, EncodingSelected));


            // The relative validity period is first converted by ValidityPeriodToGsmByte, and both
            // the hex and decimal forms use that converted value.
            var vprelDecimal = CyneTra.CyneTraGsm.ValidityPeriodToGsmByte(env.Validityperiodrel);
            var vprelHex = CyneTra.CyneTraStrings.ToHexString(vprelDecimal);
            requestParams.Replace("$vprelhex", UrlEnc(vprelHex, EncodingSelected));
            requestParams.Replace("$vprelHEX", UrlEnc(vprelHex, EncodingSelected));

            var vprelDec = vprelDecimal.ToString();
            requestParams.Replace("$vpreldec", UrlEnc(vprelDec, EncodingSelected));
            requestParams.Replace("$vprelDEC", UrlEnc(vprelDec, EncodingSelected));

            // Absolute times are written in 24-hour yyyy-MM-dd HH:mm:ss form, with no time zone
            // marker.
            var vpabsText = env.Validityperiodabs.ToString("yyyy-MM-dd HH:mm:ss");
            requestParams.Replace("$vpabs", UrlEnc(vpabsText, EncodingSelected));

            string fdtrelHex = CyneTra.CyneTraStrings.ToHexString(env.Firstdeliveryrel.ToString());
            requestParams.Replace("$fdtrelhex", UrlEnc(fdtrelHex, EncodingSelected));
            requestParams.Replace("$fdtrelHEX", UrlEnc(fdtrelHex, EncodingSelected));

            var fdtrelDec = env.Firstdeliveryrel.ToString();
            requestParams.Replace("$fdtreldec", UrlEnc(fdtrelDec, EncodingSelected));
            requestParams.Replace("$fdtrelDEC", UrlEnc(fdtrelDec, EncodingSelected));

            var fdtabsText = env.Firstdeliveryabs.ToString("yyyy-MM-dd HH:mm:ss");
            requestParams.Replace("$fdtabs", UrlEnc(fdtabsText, EncodingSelected));

            //MulticommFields
            requestParams.Replace("$dbid", UrlEnc(env.Userstr, EncodingSelected));
            requestParams.Replace("$extraid", UrlEnc(env.Userstr, EncodingSelected));

            //Optional params
            foreach (var item in env.OptionalParameters)
            {
                var s = item.Key;
                requestParams.Replace("$" + s, UrlEnc(env.OptionalParameters[item.Key], EncodingSelected));
            }

            // Current UTC time as Unix milliseconds plus the relative validity period; for
            // example, a one-hour period adds 3,600,000 ms.
            var time = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + env.Validityperiodrel;

            requestParams.Replace("$validitytime", ((long)time.TotalMilliseconds).ToString());
        }

        /// <summary>
        /// Hashes the ASCII bytes of input and returns 32 lowercase hex digits. ASCII encoding
        /// turns non-ASCII characters into '?', so different non-ASCII inputs can give the same
        /// hash.
        /// </summary>
        private string CalculateMD5Hash(string input)
        {
            MD5 md5 = MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            var sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }

            return sb.ToString().ToLower();
        }

        #endregion

    }
}
