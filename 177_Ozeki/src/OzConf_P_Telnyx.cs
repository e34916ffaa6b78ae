/*
 * Fills in the generic HTTP REST SMS protocol settings for Telnyx. Only ApiKey is serialized and
 * shown on the form by this class. The overrides fix a JSON post to a constant URL, a bearer
 * Authorization header built from ApiKey, the "from", "to" and "text" body fields, and response
 * validation on the "errors" field. Most of them are hidden and discard writes, and the
 * dictionaries are built lazily and reused.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_P_Telnyx", Namespace = "Ozeki")]
    class OzConf_P_Telnyx
        : OzConf_P_HttpRestSMS
    {
        public OzConf_P_Telnyx()
            : base("Telnyx client")
        {
        }

        /// <summary>
        /// Defaults apply only to a freshly created config; loaded configs keep their stored
        /// values.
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

        /// <summary>
        /// The ApiKey setter raises the dirty flag so that the next HttpHeaders read rebuilds the
        /// header with the new key.
        /// </summary>
        string _apiKey;
        bool _isHttpHeadersDirty;
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("ApiKey", Label = "API key", Description = "Please provide your Telnyx API key.", TabPage = "General", GroupBox = "API key")]
        public string ApiKey
        {
            get { return _apiKey; }
            set
            {
                _isHttpHeadersDirty = true;
                _apiKey = value;
            }
        }

        [OzA_Form("SmsServiceUrl", Visibility = OzVisibility.Hidden)]
        public override string SmsServiceUrl
        {
            // A constant URL with no account-specific part; the account is identified only through
            // the bearer header.
            get { return "https://api.telnyx.com/v2/messages"; }
            set { }
        }

        [OzA_Form("DataFormat", Visibility = OzVisibility.Hidden)]
        public override OzHttpContentType DataFormat
        {
            get { return OzHttpContentType.Json; }
            set { }
        }

        Dictionary<string, string> _dataFields;
        [OzA_Form("DataFields", Visibility = OzVisibility.Hidden)]
        public override Dictionary<string, string> DataFields
        {
            // Built once on first read and then shared: the setter discards writes, so anything
            // that mutates the returned dictionary changes it for every later read. The three
            // values are keywords that map the originator, the recipient and the message text.
            get
            {
                if (_dataFields != null)
                    return _dataFields;

                _dataFields = new Dictionary<string, string>(3);
                _dataFields.Add("from", "$originator");
                _dataFields.Add("to", "$recipient");
                _dataFields.Add("text", "$messagedata");
                return _dataFields;
            }
            set { }
        }


        /// <summary>
        /// Auto-property with no default, so it stays null unless assigned; the body comes from
        /// DataFields in the JSON format.
        /// </summary>
        [OzA_Form("CustomPostData", Visibility = OzVisibility.Hidden)]
        public override string CustomPostData { get; set; }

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
                // Returns the cached dictionary unless none exists yet or ApiKey changed since the
                // last build. Example: key k1 gives "Bearer k1"; setting k2 marks the cache dirty,
                // and the next read creates a new dictionary with "Bearer k2". A null key yields
                // "Bearer {ApiKey}".
                if (_httpHeaderFields != null && !_isHttpHeadersDirty)
                    return _httpHeaderFields;

                _httpHeaderFields = new(1);
                _httpHeaderFields.Add("Authorization", "Bearer " + (ApiKey ?? "{ApiKey}"));

                _isHttpHeadersDirty = false;

                return _httpHeaderFields;
            }
            set { }
        }

        [OzA_Form("SubmitReferenceFieldName", Visibility = OzVisibility.Hidden)]
        public override string SubmitReferenceFieldName
        {
            // A dotted name, unlike the flat "id" of Sinch and "sid" of Twilio.
            get { return "data.id"; }
            set { }
        }


        [OzA_Form("StatusCodeValidationEnabled", Visibility = OzVisibility.Hidden)]
        public override bool StatusCodeValidationEnabled
        {
            // Off here; OzP_Telnyx decides success from the "errors" array, not from the status
            // code.
            get { return false; }
            set { }
        }


        [OzA_Form("ResponseFieldValidationEnabled", Visibility = OzVisibility.Hidden)]
        public override bool ResponseFieldValidationEnabled
        {
            get { return true; }
            set { }
        }


        Dictionary<string, string> _responseFields;
        [OzA_Form("ResponseFields", Visibility = OzVisibility.Hidden)]
        public override Dictionary<string, string> ResponseFields
        {
            get
            {
                // Built once and shared; its single entry names "errors" with the value "[]",
                // which matches what OzP_Telnyx accepts as success.
                if (_responseFields != null)
                    return _responseFields;

                _responseFields = new(1);
                _responseFields.Add("errors", "[]");

                return _responseFields;
            }
            set { }
        }


        [OzA_Form("PhoneNumberManagementOriginator", Visibility = OzVisibility.Hidden)]
        public override OzPhoneNumberManagement PhoneNumberManagementOriginator
        {
            // Unlike Sinch and Twilio, both originator and recipient use ChangeZeroZeroToPlusSign.
            get { return OzPhoneNumberManagement.ChangeZeroZeroToPlusSign; }
            set { }
        }


        [OzA_Form("PhoneNumberManagementRecipient", Visibility = OzVisibility.Hidden)]
        public override OzPhoneNumberManagement PhoneNumberManagementRecipient
        {
            get { return OzPhoneNumberManagement.ChangeZeroZeroToPlusSign; }
            set { }
        }

        public string Name
        {
            get { return "Telnyx client"; }
        }
    }
}
