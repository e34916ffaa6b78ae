/*
 * Implements the MTN MADAPI protocol layer on top of the generic HTTP REST SMS layer, adding
 * client-credential access tokens. On connect, a missing token is requested in a background job.
 * The layer reports Connecting until that job either sets Connected or disconnects. Each outgoing
 * message is posted with the inherited request builder. A 401 reply triggers one token request and
 * one resend, and a failed token request disconnects. New tokens are written to the config, which
 * rebuilds the Bearer header, and the owning client is passed to the connection manager. Replies
 * must carry statusCode 0000 before the submit reference is read.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace Ozeki
{
    [DataContract(Name = "OzP_MtnMadapi", Namespace = "Ozeki")]
    class OzP_MtnMadapi : OzP_HttpRestSMS
    {
        public override bool IsSupportedDataTypeFromAbove(object data)
        {
            return data is OzMessageDeliveryTask;
        }
        
        public override bool IsSupportedDataTypeFromBelow(object data)
        {
            return data is OzPDU;
        }

        #region Execute Http requests

        /// <summary>
        /// Adds debug logging around OzHttpClient.HttpDownload. The request is logged in both
        /// cases, but the response only when the download returned true. submitSms relies on a 401
        /// reply coming back with a true result and a status code to inspect.
        /// </summary>
        private bool httpDownload(OzHttpDownloadParams downParams)
        {
            // Log the HTTP http request and response.
            if (!OzHttpClient.HttpDownload(downParams))
            {
                OzLogger.Log(LogSource, LogLevel.Debug, "-->", downParams.LogRequest);
                return false;
            }
            OzLogger.Log(LogSource, LogLevel.Debug, "-->", downParams.LogRequest);
            OzLogger.Log(LogSource, LogLevel.Debug, "<--", downParams.LogResponse);
            return true;

        }

        #endregion

        /// <summary>
        /// Null if Config is not an OzConf_P_MtnMadapi.
        /// </summary>
        public OzConf_P_MtnMadapi ConfigOfImpl => Config as OzConf_P_MtnMadapi;
        
        /// <summary>
        /// Request an access token.
        /// </summary>
        /// <param name="accessToken">The response access token (may be <c>null</c>).</param>
        /// <param name="errorMessage">An error message (may be <c>null</c>).</param>
        /// <returns>Return <c>true</c> if the operation was successfull; otherwise <c>false</c>.</returns>
        private bool tryRequestAccessToken(out string accessToken, out string errorMessage)
        {
            // Turns any exception from requestAccessToken, including missing settings, transport
            // errors and a bad reply, into false plus the exception message. Callers then branch
            // without their own try/catch.
            try
            {
                accessToken  = requestAccessToken();
                errorMessage = null;
                return true;
            }
            catch (Exception e)
            {
                accessToken  = null;
                errorMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Safely update the access token. This method:
        /// - updates the config which leads to updated config file.
        /// - sets the access token key-value in the HTTP header field.
        /// </summary>
        /// <param name="accessToken">The new access token.</param>
        private void updateAccessToken(string accessToken)
        {
            // Assigning AccessToken marks the header cache stale, so the next request carries
            // Bearer with this token. A null token leaves the {AccessToken} text in the header.
            ConfigOfImpl.AccessToken = accessToken;
            // The direct cast needs Owner to be the OzC_MtnMadapiRestClient that built this stack.
            // That client sets it in its createProtocolStack; with any other Owner the cast
            // throws.
            OzConnectionManager.Instance.MasterUpdate((OzC_MtnMadapiRestClient)Owner);
            // Only whether a token is present is logged, never its value.
            OzLogger.Log(LogSource, LogLevel.Info, "Access token updated: " + (accessToken == null ? "<null>" : "<hidden>"));
        }

        /// <summary>
        /// Request an access token using then configured app credentials. This may throw an exception
        /// if the operation is fail.
        /// </summary>
        private string requestAccessToken()
        {
            string consumerKey    = ConfigOfImpl.ConsumerKey;
            string consumerSecret = ConfigOfImpl.ConsumerSecret;
            string accessTokenUrl = ConfigOfImpl.AccessTokenUrl;

            // These checks run before any network call, so missing settings fail with a message
            // that points at the config form.
            if (string.IsNullOrWhiteSpace(consumerKey) || string.IsNullOrWhiteSpace(consumerSecret))
            {
                throw new Exception("Consumer details are not provided. Please enter the consumer key and secret on the config form.");
            }
            if (string.IsNullOrWhiteSpace(accessTokenUrl))
            {
                throw new Exception("No access token URL provided. Please enter the access token URL on the config form.");
            }

            OzLogger.Log(LogSource, LogLevel.Info, "Requesting access token using the configured consumer key and consumer secret.");
            OzLogger.Log(LogSource, LogLevel.Info, "Using the access token generation service: " + accessTokenUrl);

            OzHttpDownloadParams downParams = createDownloadParams_RequestAccessToken(consumerKey, consumerSecret, accessTokenUrl);
            // Only a transport failure throws here. An HTTP error reply falls through to parsing,
            // where a missing or non-string access_token then throws.
            if (!httpDownload(downParams))
            {
                throw new Exception("HTTP request error occurred. " + downParams.Error);
            }
            
            JToken jsonRoot = DeserializeNJSON(downParams.ResponseString);
            return readAccessToken_ThrowIfFailed(downParams, jsonRoot);
        }

        /// <summary>
        /// Create the HTTP request parameters for requesting an access token.
        /// </summary>
        private OzHttpDownloadParams createDownloadParams_RequestAccessToken(string clientId, string clientSecret, string accessTokenUrl)
        {
            // Only the host part of the token URL is kept, and it is sent as an explicit Host
            // header.
            CyneTraStrings.GetProtocolHostPath(accessTokenUrl, out string _, out string host, out string _);
            Dictionary<string, string> _headers = new Dictionary<string, string>(2);
            _headers.Add("Content-Type", "application/x-www-form-urlencoded");
            _headers.Add("Host", host);

            // Form-encoded body with both values URL-encoded. For example, key a&b and secret s
            // give client_id=a%26b&client_secret=s.
            string postData = "client_id=" + CyneTraStrings.UrlEncode(clientId) + "&client_secret=" + CyneTraStrings.UrlEncode(clientSecret);

            // A synchronous request that uses the configured SMS request timeout and proxy.
            // Certificate validation stays on, while the Expect: 100-continue handshake and the
            // gateway's own extra headers are turned off.
            OzHttpDownloadParams downParams = new OzHttpDownloadParams()
            {
                RequestMethod                  = HTTPRequestMethod.POST,
                Url                            = accessTokenUrl,
                TimeoutInSec                   = ConfigOfImpl.RequestTimeoutInSec,
                ProxyConfig                    = GetProxyConfig(),
                DisableCertificateValidation   = false,
                DisableExpect100Continue       = true,
                DisableAttachOzekiHeaders      = true,
                RequestHeaders                 = _headers,
                PostData                       = postData,
                Async                          = false
            };
            return downParams;
        }

        private string readAccessToken_ThrowIfFailed(OzHttpDownloadParams downParams, JToken jsonRoot)
        {
            if (jsonRoot == null)
            {
                throw new Exception("JSON deserialization failed. " + downParams.ResponseString);
            }
            // The token must be a JSON string; a missing field, a number or an object is rejected.
            JToken access_token = jsonRoot["access_token"];
            if (access_token == null || access_token.Type != JTokenType.String)
            {
                throw new Exception("access_token field does not exist or not a type of string.");
            }
            return jsonRoot["access_token"].Value<string>();
        }

        #region Transfer PDU

        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            // Only message delivery tasks are sent. Any other data returns Error with a fixed
            // message.
            if (data is OzMessageDeliveryTask)
            {
                // The submit is reported (OnSubmitSuccessful/OnSubmitFailed) on Successful and Rejected.
                return submitSms(data as OzMessageDeliveryTask, out transferReferenceIDorErrorMessage) == OzProcResult.Success ? OzProcResult.Successful : OzProcResult.Rejected;
            }
            transferReferenceIDorErrorMessage = "Unsupported PDU format.";
            return OzProcResult.Error;
        }
        
        #endregion

        #region Transmit SMS

        /// <summary>
        /// Submit the SMS to the server.
        /// </summary>
        /// <returns>In case of success the task contains a list of assigned IDs, otherwise <c>null</c>.</returns>
        private OzProcResult submitSms(OzMessageDeliveryTask task, out string submitReferenceOrErrorMessage)
        {
            try
            {
                OzLogger.Log(LogSource, LogLevel.Info, "Sending SMS... " + task.Message.ToString());
                // CreateDownloadParams is inherited and builds the request from the config,
                // including the cached Authorization header.
                OzHttpDownloadParams downParams = CreateDownloadParams(task.Message);
                bool isRequestSucceeded = httpDownload(downParams);
                // A token refresh is tried only when the transport succeeded and the server
                // answered 401 Unauthorized. Any other status goes straight to body validation.
                bool isAccessTokenNeeded = isRequestSucceeded && (downParams.ResponseStatusCode == HttpStatusCode.Unauthorized);
                if (isAccessTokenNeeded)
                {
                    string accessToken;
                    string errorMessage;
                    if (!tryRequestAccessToken(out accessToken, out errorMessage))
                    {
                        // Clearing the stored token means the next connect requests a fresh one,
                        // since PerformConnect checks for an empty token.
                        updateAccessToken(null);
                        submitReferenceOrErrorMessage = "Failed to request an access token. " + errorMessage;
                        OzLogger.Log(LogSource, LogLevel.Error, submitReferenceOrErrorMessage);
                        // Failing to request an access code is a serious problem, so breaking the connetion.
                        Disconnect(submitReferenceOrErrorMessage);
                        return OzProcResult.Error;
                    }

                    updateAccessToken(accessToken);
                    // The params are rebuilt after the update so the retry carries the new Bearer
                    // header. There is only one retry; a second 401 is not refreshed and goes on
                    // to validation.
                    downParams = CreateDownloadParams(task.Message);
                    isRequestSucceeded = httpDownload(downParams);
                }
                
                if (!isRequestSucceeded)
                {
                    submitReferenceOrErrorMessage = "HTTP request error occurred. " + downParams.Error;
                    OzLogger.Log(LogSource, LogLevel.Error, submitReferenceOrErrorMessage);
                    return OzProcResult.Error;
                }

                // A reply whose statusCode is not 0000 makes validation throw. The catch below
                // then turns that into Error with the message.
                JToken jsonRoot = DeserializeNJSON(downParams.ResponseString);
                validateResponse_ThrowIfFailed(downParams, jsonRoot);
                submitReferenceOrErrorMessage = ReadSubmitReference(downParams, jsonRoot);
                return OzProcResult.Success;
            }
            catch (Exception e)
            {
                // Any exception from parsing, validation, reading the reference or the token
                // update ends as Error, with its message as the out value.
                submitReferenceOrErrorMessage = e.Message;
                OzLogger.Log(LogSource, LogLevel.Error, submitReferenceOrErrorMessage);
                return OzProcResult.Error;   
            }
        }

        protected override Dictionary<string, string> GetHeaders()
        {
            // Replaces any Host header from the base with the host of SmsServiceUrl. The Remove is
            // needed because Dictionary.Add throws on a duplicate key.
            CyneTraStrings.GetProtocolHostPath(ConfigOfImpl.SmsServiceUrl, out string _, out string host, out string _);
            Dictionary<string, string> headers = base.GetHeaders();
            headers.Remove("Host");
            headers.Add("Host", host);
            return headers;
        }

        #endregion

        #region Verify HTTP responses
        
        private void validateResponse_ThrowIfFailed(OzHttpDownloadParams downParams, JToken jsonRoot)
        {
            // Skipped when response-field validation is off, although OzConf_P_MtnMadapi always
            // reports it as on.
            if (!ConfigOfImpl.ResponseFieldValidationEnabled)
            {
                return;
            }

            try
            {
                // Any failure, including one caused by a missing statusCode field, is rethrown
                // with a common prefix.
                ValidateResponse_ThrowIfFailed(jsonRoot, downParams);
            }
            catch (Exception e)
            {
                throw new Exception("Response validation failed. " + e.Message);
            }
        }

        /// <summary>
        /// Additional validation of the response JSON. This is useful of the service provider
        /// has some weird logic for indicating the operation result.
        /// </summary>
        /// <param name="jsonRoot">Response JSON root.</param>
        /// <param name="downParams">Requesr parameters used for sending the JSON request.</param>
        protected override void ValidateResponse_ThrowIfFailed(JToken jsonRoot, OzHttpDownloadParams downParams)
        {
            // 0000 is accepted as success. Otherwise the status message, support message and
            // transaction ID are gathered into the error text, each with a fallback when absent.
            if (jsonRoot["statusCode"].Value<string>() == "0000")
            {
                return;
            }
            // For example, statusMessage Bad, no supportMessage and transactionId t1 give "Bad, no
            // supportMessage, Transaction ID: t1".
            string statusMessage  = jsonRoot["statusMessage"]?.Value<string>() ?? "no statusMessage";
            string supportMessage = jsonRoot["supportMessage"]?.Value<string>() ?? "no supportMessage";
            string transactionId  = jsonRoot["transactionId"]?.Value<string>() ?? "no transactionId";
            throw new Exception(statusMessage + ", " + supportMessage + ", Transaction ID: " + transactionId);
        }

        #endregion

        #region Constructor

        public OzP_MtnMadapi() {}
        public OzP_MtnMadapi(OzConf_P_MtnMadapi conf) : base(conf) {}

        #endregion

        #region Connect and request access token on-demand

        protected override OzConnectionState PerformConnect()
        {
            // A null or empty token makes the connect finish asynchronously. Any stored token,
            // even an expired one, goes straight to the base connect and relies on the 401
            // handling in submitSms.
            if (string.IsNullOrEmpty(ConfigOfImpl.AccessToken))
            {
                // The token request runs as a background job, so this connect call returns without
                // waiting for the HTTP round trip.
                requestAccessToken_AndPerformConnectAsync();
                return OzConnectionState.Connecting;
            }
            return base.PerformConnect();
        }
        
        /// <summary>
        /// Request the access token asynchronously and continue the connect procedure if finished.
        /// </summary>
        private void requestAccessToken_AndPerformConnectAsync()
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync(
                // A friendly name for your background job doing this operation.
                "OzP_MtnMadapi/requestAccessToken_AndPerformConnect",
                // Your actual method to be called.
                requestAccessToken_AndPerformConnect);
        }

        /// <summary>
        /// Request the access code and continue the connect procedure.
        /// </summary>
        private void requestAccessToken_AndPerformConnect()
        {
            string accessToken;
            string errorMessage;
            // On failure, the connection is dropped with the error as the reason. On success, the
            // token is stored and the layer is marked Connected directly, without going through
            // base.PerformConnect.
            if (!tryRequestAccessToken(out accessToken, out errorMessage))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Failed to request an access token. " + errorMessage);
                Disconnect("Failed to request an access token. " + errorMessage);
                return;
            }
            updateAccessToken(accessToken);
            SetConnectionState(OzConnectionState.Connected, null);
        }

        #endregion
    }
}
