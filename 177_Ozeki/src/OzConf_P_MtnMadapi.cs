/*
 * Configures the MTN MADAPI protocol layer on top of the generic HTTP REST SMS settings. The form
 * shows the app credentials, the token URL, the SMS service URL and the stored access token. Most
 * inherited REST options are pinned to fixed values through hidden fields and setters that ignore
 * input. These fix a JSON body template, a Bearer Authorization header, data.requestId as the
 * submit reference, response-field validation on, status-code validation off, and addresses kept
 * unchanged. The Authorization header is cached and rebuilt after AccessToken changes, so the
 * protocol layer only has to assign AccessToken.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_P_MtnMadapi", Namespace = "Ozeki")]
    class OzConf_P_MtnMadapi : OzConf_P_HttpRestSMS
    {
        #region Constants

        private const string TAB_URL = "URL";

        private const string GROUP_APP_CREDENTIALS = "App credentials";

        private const string GROUP_ACCESS_TOKEN = "Access token";

        #endregion

        #region Config properties

        /// <summary>
        /// Stored under the data member name ProductionKey, not the property name. Changing that
        /// name would stop existing config files from restoring this value.
        /// </summary>
        [DataMember(Name = "ProductionKey")]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form(
            "ConsumerKey",
            Label = "Consumer key",
            Type = typeof(OzGPC_PasswordBox),
            TabPage = "General",
            GroupBox = GROUP_APP_CREDENTIALS,
            Description = "Provide the credentials of your approved app."
        )]
        public string ConsumerKey { get; set; }

        /// <summary>
        /// Stored as ProductionSecret, under the same naming rule as ConsumerKey.
        /// </summary>
        [DataMember(Name = "ProductionSecret")]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form(
            "ConsumerSecret",
            Label = "Consumer secret",
            Type = typeof(OzGPC_PasswordBox),
            TabPage = "General",
            GroupBox = GROUP_APP_CREDENTIALS
        )]
        public string ConsumerSecret { get; set; }

        /// <summary>
        /// Null means the value was never set; the AccessTokenUrl getter then returns a built-in
        /// default URL.
        /// </summary>
        private string _accessTokenUrl;

        [DataMember(Name = "URLAccessToken")]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form(
            "AccessTokenUrl",
            Label = "Access token generation",
            LabelPosition = OzA.LabelPosition.Before_top_left,
            Description = "Please provide the access token generation URL.",
            Type = typeof(OzGPC_TextArea_2Lines),
            TabPage = TAB_URL,
            GroupBox = GROUP_ACCESS_TOKEN
        )]
        public string AccessTokenUrl { get { return _accessTokenUrl ?? "https://sandbox.api.mtn.com/oauth/client_credential/accesstoken?grant_type=client_credentials"; } set { _accessTokenUrl = value; } }

        /// <summary>
        /// Null means the value was never set; SmsServiceUrl then falls back to a built-in default.
        /// </summary>
        private string _smsServiceUrl;

        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form(
            "SmsServiceUrl",
            Label = "SMS Service",
            LabelPosition = OzA.LabelPosition.Before_top_left,
            Description = "Please provide the SMS Service URL.",
            Type = typeof(OzGPC_TextArea_2Lines),
            TabPage = TAB_URL,
            GroupBox = "SMS service"
        )]
        public override string SmsServiceUrl { get { return _smsServiceUrl ?? "https://api.mtn.com/v2/messages/sms/outbound"; } set { _smsServiceUrl = value; } }

        private string _accessToken;

        /// <summary>
        /// Set on every AccessToken assignment, and cleared once HttpHeaders rebuilds its cache.
        /// </summary>
        private bool _isHttpHeadersDirty;

        [DataMember]
        [OzA_Form(
            "AccessToken",
            Label = "Downloaded access token",
            LabelPosition = OzA.LabelPosition.Before_top_left,
            Description = "This is the downloaded access token.",
            TabPage = TAB_URL,
            GroupBox = GROUP_ACCESS_TOKEN,
            Popup = "Leave blank"
        )]
        public string AccessToken
        {
            get { return _accessToken; }
            set
            {
                _accessToken = value;
                // Marks the cached header as stale, so the next HttpHeaders read carries the new
                // token. This holds even when the same value is assigned again.
                _isHttpHeadersDirty = true;
            }
        }

        [OzA_Form("DataFormat", Visibility = OzVisibility.Hidden)]
        public override OzHttpContentType DataFormat
        {
            // Always JSON; the setter ignores any value assigned from the form or elsewhere.
            get { return OzHttpContentType.Json; }
            set { }
        }

        [OzA_Form("DataFields", Visibility = OzVisibility.Hidden)]
        public override Dictionary<string, string> DataFields { get; set; }

        [OzA_Form("CustomPostData", Visibility = OzVisibility.Hidden)]
        public override string CustomPostData
        {
            get
            {
                // A template with $originator, $recipient, $messagedata and $messageid
                // placeholders. The recipient is placed in a one-element receiverAddress array,
                // and the message ID is sent as clientCorrelator.
                return "{\r\n" +
                       "  \"senderAddress\": \"$originator\",\r\n" +
                       "  \"receiverAddress\": [\"$recipient\" ],\r\n" +
                       "  \"message\": \"$messagedata\",\r\n" +
                       "  \"clientCorrelator\": \"$messageid\"\r\n" +
                       "}";
            }
            set { }
        }

        [OzA_Form("HttpBasicAuthUsername", Visibility = OzVisibility.Hidden)]
        public override string HttpBasicAuthUsername { get; set; }

        [OzA_Form("HttpBasicAuthPassword", Visibility = OzVisibility.Hidden)]
        public override string HttpBasicAuthPassword { get; set; }

        private Dictionary<string, string> _httpHeaderFields;

        [OzA_Form("HttpHeaders", Visibility = OzVisibility.Hidden)]
        public override Dictionary<string, string> HttpHeaders
        {
            get
            {
                // The cached dictionary is reused only when it exists and no token change has
                // happened since it was built.
                if (_httpHeaderFields != null && !_isHttpHeadersDirty)
                {
                    return _httpHeaderFields;
                }
                // Builds a one-entry header. For example, token abc gives Authorization: Bearer
                // abc. With a null token, the literal text {AccessToken} follows Bearer instead.
                _httpHeaderFields = new Dictionary<string, string>(1);
                _httpHeaderFields.Add("Authorization", "Bearer " + (AccessToken ?? "{AccessToken}"));
                _isHttpHeadersDirty = false;
                return _httpHeaderFields;
            }
            set { }
        }

        [OzA_Form("SubmitReferenceFieldName", Visibility = OzVisibility.Hidden)]
        public override string SubmitReferenceFieldName { get { return "data.requestId"; } set { } }

        [OzA_Form("StatusCodeValidationEnabled", Visibility = OzVisibility.Hidden)]
        public override bool StatusCodeValidationEnabled { get { return false; } set { } }

        [OzA_Form("ResponseFieldValidationEnabled", Visibility = OzVisibility.Hidden)]
        public override bool ResponseFieldValidationEnabled { get { return true; } set { } }

        [OzA_Form("ResponseFields", Visibility = OzVisibility.Hidden)]
        public override Dictionary<string, string> ResponseFields { get; set; }

        [OzA_Form("PhoneNumberManagementOriginator", Visibility = OzVisibility.Hidden)]
        public override OzPhoneNumberManagement PhoneNumberManagementOriginator { get { return OzPhoneNumberManagement.KeepOriginalAddress; } set { } }

        [OzA_Form("PhoneNumberManagementRecipient", Visibility = OzVisibility.Hidden)]
        public override OzPhoneNumberManagement PhoneNumberManagementRecipient { get { return OzPhoneNumberManagement.KeepOriginalAddress; } set { } }

        #endregion

        public OzConf_P_MtnMadapi() : base("MTN MADAPI") { }

        /// <summary>
        /// Only newly created configs get these defaults: empty PhoneNumber, a 10-second request
        /// timeout, and fresh HTTPS and proxy settings. Loaded configs keep their stored values.
        /// </summary>
        protected override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            if (createAction == OzCreateAction.Created)
            {
                PhoneNumber             = "";
                RequestTimeoutInSec     = 10;

                HttpsClient = new OzConf_HttpsClient();
                Proxy       = new OzConf_Proxy();
            }
        }

        /// <summary>
        /// Returns the same fixed text that is passed to the base constructor.
        /// </summary>
        public string Name { get { return "MTN MADAPI"; } }
    }
}
