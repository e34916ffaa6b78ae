/*
 * Protocol settings for Clickatell. The user supplies an API key and a message type, and these are
 * the only serialized, visible fields. The message type selects the JSON body template. The key
 * becomes the Authorization header, which is cached and rebuilt after the key changes. All other
 * REST SMS settings are hidden overrides with fixed getters and ignoring setters, apart from the
 * basic-auth and data-field auto-properties. Both originator and recipient addresses are kept
 * exactly as given.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Collections.Generic;
using Ozeki.Common;
using static Ozeki.OzConf_P_HttpRestSMS;

namespace Ozeki
{
    [DataContract(Name = "OzConf_P_Clickatell", Namespace = nameof(Ozeki))]
    internal class OzConf_P_Clickatell : OzConf_P_HttpRestSMS
    {
        private const string GROUP_HTTP_API_DETAILS = "HTTP API Details";


        public OzConf_P_Clickatell() : base("Clickatell client") { }


        #region Serialized propertiess
        /// <summary>
        /// Backing field for ApiKey, so the setter can flag the cached headers.
        /// </summary>
        private string _apiKey;
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("ApiKey", Label = "API key", Description = "Please provide your Clickatell API key.", TabPage = "General", GroupBox = GROUP_HTTP_API_DETAILS)]
        public string ApiKey
        {
            get { return _apiKey; }
            set
            {
                // Marking the headers dirty makes the next HttpHeaders read rebuild the
                // Authorization value from the new key; without it the old key would be sent.
                _isHttpHeadersDirty = true;
                _apiKey = value;
            }
        }

        /// <summary>
        /// Serialized and shown as an enum combo box; its value alone decides which body template
        /// CustomPostData returns.
        /// </summary>
        [DataMember]
        [OzA_Form("MessageType", Label = "Messaging Type", Description = "Select the type of messages you want to send to your customers.", Type = typeof(OzGPC_ComboBox_Enum<OzClickatellMessageType>), TabPage = "General", GroupBox = GROUP_HTTP_API_DETAILS)]
        public OzClickatellMessageType MessageType { get; set; }
        #endregion



        protected override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            //Load default only.
            if (createAction == OzCreateAction.Created)
            {
                PhoneNumber = "";
                RequestTimeoutInSec = 10;
                HttpsClient = new OzConf_HttpsClient();
                Proxy = new OzConf_Proxy();
            }
        }

        public string Name => "Clickatell client";

        #region Hidden properties

        [OzA_Form("SmsServiceUrl", Visibility = OzVisibility.Hidden)]
        public override string SmsServiceUrl
        {
            get { return "https://platform.clickatell.com/messages"; }
            set { }
        }


        [OzA_Form("DataFormat", Visibility = OzVisibility.Hidden)]
        public override OzHttpContentType DataFormat
        {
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
                // OneWay uses a body without a sender and TwoWay adds "from"; any other
                // MessageType value yields an empty string.
                switch(MessageType)
                {
                    case OzClickatellMessageType.OneWay: return getCustomDataOneWay();
                    case OzClickatellMessageType.TwoWay: return getCustomDataTwoWay();
                    default: return "";
                }
            }
            set { }
        }

        /// <summary>
        /// The recipient is wrapped in a one-element JSON array, and no "from" field is sent.
        /// </summary>
        private string getCustomDataOneWay()
        {
            return
                "{" +
                "\r\n  \"content\": \"$messagedata\"," +
                "\r\n  \"to\": [ \"$recipient\" ]" +
                "\r\n}";
        }

        /// <summary>
        /// Same as the one-way body plus a "from" field carrying the originator token.
        /// </summary>
        private string getCustomDataTwoWay()
        {
            return
                "{" +
                "\r\n  \"content\": \"$messagedata\"," +
                "\r\n  \"to\": [ \"$recipient\" ]," +
                "\r\n  \"from\": \"$originator\"" +
                "\r\n}";
        }


        /// <summary>
        /// Plain auto-properties, unlike the fixed getters: they keep whatever is assigned, though
        /// the form hides them.
        /// </summary>
        [OzA_Form("HttpBasicAuthUsername", Visibility = OzVisibility.Hidden)]
        public override string HttpBasicAuthUsername { get; set; }


        [OzA_Form("HttpBasicAuthPassword", Visibility = OzVisibility.Hidden)]
        public override string HttpBasicAuthPassword { get; set; }

        /// <summary>
        /// The cache is rebuilt when it is null or when ApiKey has been set since the last build;
        /// the null check alone ensures a build on the first read even if no setter ran.
        /// </summary>
        private bool _isHttpHeadersDirty = false;
        private Dictionary<string, string> _httpHeaderFields;
        [OzA_Form("HttpHeaders", Visibility = OzVisibility.Hidden)]
        public override Dictionary<string, string> HttpHeaders
        {
            get
            {
                if (_httpHeaderFields == null || _isHttpHeadersDirty)
                {
                    _httpHeaderFields = new Dictionary<string, string>(1);
                    // The raw key is the whole header value, with no scheme prefix; a null key
                    // gives the literal {ApiKey}. Example: key "k1" yields Authorization: k1.
                    _httpHeaderFields.Add("Authorization", ApiKey ?? "{ApiKey}");
                    _isHttpHeadersDirty = false;
                }

                return _httpHeaderFields;
            }
            // Assignments are ignored, so the header can only come from ApiKey.
            set { }
        }


        [OzA_Form("SubmitReferenceFieldName", Visibility = OzVisibility.Hidden)]
        public override string SubmitReferenceFieldName
        {
            get { return "messages[0].apiMessageId"; }
            set { }
        }


        [OzA_Form("StatusCodeValidationEnabled", Visibility = OzVisibility.Hidden)]
        public override bool StatusCodeValidationEnabled
        {
            get { return false; }
            set { }
        }

        [OzA_Form("ResponseFieldValidationEnabled", Visibility = OzVisibility.Hidden)]
        public override bool ResponseFieldValidationEnabled
        {
            get { return true; }
            set { }
        }


        /// <summary>
        /// Created once on first read and never replaced; it pairs the errorCode path with the text
        /// "null".
        /// </summary>
        private Dictionary<string, string> _responseFields;
        [OzA_Form("ResponseFields", Visibility = OzVisibility.Hidden)]
        public override Dictionary<string, string> ResponseFields
        {
            get
            {
                if(_responseFields == null)
                {
                    _responseFields = new Dictionary<string, string>(1);
                    _responseFields.Add("errorCode", "null");
                }
                return _responseFields;
            }
            set { }
        }



        /// <summary>
        /// Both address-management settings are pinned to KeepOriginalAddress, and their setters
        /// discard input.
        /// </summary>
        [OzA_Form("PhoneNumberManagementOriginator", Visibility = OzVisibility.Hidden)]
        public override OzPhoneNumberManagement PhoneNumberManagementOriginator
        {
            get => OzPhoneNumberManagement.KeepOriginalAddress;
            set { }
        }


        [OzA_Form("PhoneNumberManagementRecipient", Visibility = OzVisibility.Hidden)]
        public override OzPhoneNumberManagement PhoneNumberManagementRecipient
        {
            get => OzPhoneNumberManagement.KeepOriginalAddress;
            set { }
        }


        #endregion
    }
}
