/*
 * Fills in the generic HTTP REST SMS protocol settings for Sinch. ServicePlanId and ApiToken are
 * the two members this class adds to the form and to serialization. The overrides fix the request
 * URL, the JSON body, the bearer header and the response handling, and hide them from the form;
 * most of them discard writes. The URL embeds ServicePlanId, and the Authorization header embeds
 * ApiToken through a cached dictionary that is rebuilt after the token changes.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_P_Sinch", Namespace = "Ozeki")]
    class OzConf_P_Sinch
        : OzConf_P_HttpRestSMS
    {
        public OzConf_P_Sinch()
            : base("Sinch client")
        {
        }

        /// <summary>
        /// Defaults apply only to a freshly created config; a loaded one keeps its stored values,
        /// so changing these defaults affects new configs only.
        /// </summary>
        protected override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            if (createAction == OzCreateAction.Created)
            {                
                this.PhoneNumber = "";
                this.RequestTimeoutInSec = 10;
                this.HttpsClient = new OzConf_HttpsClient();
                this.Proxy = new OzConf_Proxy();
            }
        }

        const string GROUP_API_CREDENTIALS = "API credentials";

        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("ServicePlanId", Label = "Service Plan Id", Description = "Please provide your Sinch API credentials.", TabPage = "General", GroupBox = GROUP_API_CREDENTIALS)]
        public string ServicePlanId
        {
            get;
            set;
        }

        /// <summary>
        /// Set by the ApiToken setter and cleared when HttpHeaders rebuilds, so the header follows
        /// the latest token.
        /// </summary>
        string _apiToken;
        bool _isHttpHeadersDirty;
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("ApiToken", Label = "API token", TabPage = "General", GroupBox = GROUP_API_CREDENTIALS)]
        public string ApiToken
        {
            get { return _apiToken; }
            set
            {
                _apiToken = value;
                _isHttpHeadersDirty = true;
            }
        }

        [OzA_Form("SmsServiceUrl", Visibility = OzVisibility.Hidden)]
        public override string SmsServiceUrl
        {
            // Recomputed on every read, so it tracks the current ServicePlanId. If ServicePlanId
            // is null, the literal text {ServicePlanId} ends up in the path. The empty setter
            // discards writes.
            get { return "https://sms.api.sinch.com/xms/v1/" + (ServicePlanId ?? "{ServicePlanId}") + "/batches"; }
            set { }
        }

        [OzA_Form("DataFormat", Visibility = OzVisibility.Hidden)]
        public override OzHttpContentType DataFormat
        {
            get { return OzHttpContentType.Json; }
            set { }
        }


        /// <summary>
        /// Auto-property with no default, so it stays null unless assigned; the request body is
        /// given by CustomPostData instead.
        /// </summary>
        [OzA_Form("DataFields", Visibility = OzVisibility.Hidden)]
        public override Dictionary<string, string> DataFields
        {
            get; set;
        }


        [OzA_Form("CustomPostData", Visibility = OzVisibility.Hidden)]
        public override string CustomPostData
        {
            get
            {
                // Fixed JSON template that uses the $originator, $recipient and $messagedata
                // keywords; "to" is a one-element array.
                return
@"{
  ""from"": ""$originator"",
  ""to"": [""$recipient"" ],
  ""body"": ""$messagedata""
}";
            }
            set { }
        }

        [OzA_Form("HttpBasicAuthUsername", Visibility = OzVisibility.Hidden)]
        public override string HttpBasicAuthUsername { get; set; }

        [OzA_Form("HttpBasicAuthPassword", Visibility = OzVisibility.Hidden)]
        public override string HttpBasicAuthPassword { get; set; }

        Dictionary<string, string> _httpHeaderFields;
        [OzA_Form("HttpHeaders", Visibility = OzVisibility.Hidden)]
        public override Dictionary<string, string> HttpHeaders
        {
            get
            {
                // Returns the cached dictionary unless none exists yet or ApiToken changed since
                // the last build. Example: token t1 gives "Bearer t1"; setting t2 marks the cache
                // dirty, and the next read builds a new dictionary with "Bearer t2", while earlier
                // references still hold the old one. A null token yields "Bearer {ApiToken}".
                if (_httpHeaderFields != null && !_isHttpHeadersDirty)
                    return _httpHeaderFields;

                _httpHeaderFields = new(1);
                _httpHeaderFields.Add("Authorization", "Bearer " + (ApiToken ?? "{ApiToken}"));

                _isHttpHeadersDirty = false;

                return _httpHeaderFields;
            }
            set { }
        }


        [OzA_Form("SubmitReferenceFieldName", Visibility = OzVisibility.Hidden)]
        public override string SubmitReferenceFieldName
        {
            get { return "id"; }
            set { }
        }


        [OzA_Form("StatusCodeValidationEnabled", Visibility = OzVisibility.Hidden)]
        public override bool StatusCodeValidationEnabled
        {
            // Off here because OzP_Sinch's ValidateResponse_ThrowIfFailed tests the status code
            // itself.
            get { return false; }
            set { }
        }


        [OzA_Form("ResponseFieldValidationEnabled", Visibility = OzVisibility.Hidden)]
        public override bool ResponseFieldValidationEnabled
        {
            get { return true; }
            set { }
        }


        [OzA_Form("ResponseFields", Visibility = OzVisibility.Hidden)]
        public override Dictionary<string, string> ResponseFields
        {
            // Null unless assigned, whereas Telnyx and Twilio build a fixed set.
            get; set;
        }
        
        [OzA_Form("PhoneNumberManagementOriginator", Visibility = OzVisibility.Hidden)]
        public override OzPhoneNumberManagement PhoneNumberManagementOriginator
        {
            // KeepOriginalAddress on both sides, as in Twilio; Telnyx uses
            // ChangeZeroZeroToPlusSign instead.
            get { return OzPhoneNumberManagement.KeepOriginalAddress; }
            set { }
        }


        [OzA_Form("PhoneNumberManagementRecipient", Visibility = OzVisibility.Hidden)]
        public override OzPhoneNumberManagement PhoneNumberManagementRecipient
        {
            get { return OzPhoneNumberManagement.KeepOriginalAddress; }
            set { }
        }

        /// <summary>
        /// Not an override; a fixed string equal to the one passed to the base constructor.
        /// </summary>
        public string Name
        {
            get { return "Sinch client"; }
        }
    }
}
