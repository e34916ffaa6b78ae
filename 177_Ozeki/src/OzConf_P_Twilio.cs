/*
 * Fills in the generic HTTP REST SMS protocol settings for Twilio as a URL-encoded post.
 * AccountSid goes into the URL path and is also the basic-auth username, and AuthToken is the
 * password. Body, From and To come from a lazily built, shared DataFields dictionary. The optional
 * max price and attempt settings are serialized here but reach the request only through
 * OzP_Twilio.GetDataFields, and only when their enabled flags are set. Response handling expects
 * "error_code" and "error_message" fields.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_P_Twilio", Namespace = "Ozeki")]
    class OzConf_P_Twilio
        : OzConf_P_HttpRestSMS
    {
        public OzConf_P_Twilio()
            : base("Twilio client")
        {
        }

        /// <summary>
        /// Defaults apply only to freshly created configs. MaxPrice starts at 0.1 and Attempt at 1,
        /// but both enabled flags start false, so neither value is sent until the user turns it on.
        /// </summary>
        protected override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            if (createAction == OzCreateAction.Created)
            {                
                this.PhoneNumber = "";
                this.RequestTimeoutInSec = 10;
                this.HttpsClient = new OzConf_HttpsClient();
                this.Proxy = new OzConf_Proxy();
                this.MaxPriceEnabeld = false;
                this.MaxPrice = 0.1;
                this.AttemptEnabled = false;
                this.Attempt = 1;
            }
        }

        const string GROUP_API_CREDENTIALS = "API credentials";
        const string GROUP_OPTIONAL = "Optional";

        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("AccountSid", Label = "Account Sid", Description = "Please provide your Twilio API credentials.", TabPage = "General", GroupBox = GROUP_API_CREDENTIALS)]
        public string AccountSid {get; set;}

        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("AuthToken", Label = "Auth token", TabPage = "General", GroupBox = GROUP_API_CREDENTIALS)]
        public string AuthToken {get; set;}

        [DataMember]
        [OzA_Form("MaxPriceEnabeld", Label = "", LabelPosition = OzA.LabelPosition.After, After = "Limit max price", Description = "The maximum total price in US dollars that you will pay for the message to be delivered. All messages are queued for delivery and the message cost is checked before the message is sent. Can be a decimal value that has up to 4 decimal places.", Popup = "If the cost exceeds \"Max price\", the message will fail and a status of Failed is sent to the status callback. If \"Limit max price\" is unchecked, the message cost is not checked.", TabPage = "General", GroupBox = GROUP_OPTIONAL, GroupBoxHidden = true)]
        public bool MaxPriceEnabeld { get; set; }

        /// <summary>
        /// The picker limits the value to the range 0 to double.MaxValue; it is sent with invariant
        /// culture by OzP_Twilio.
        /// </summary>
        [DataMember]
        [OzA_Form("MaxPrice", Label = "Max price", After = "USD", Type = typeof(OzGPC_NumberPickerDouble), InitParameters = new object[] { 0, double.MaxValue }, TabPage = "General", GroupBox = GROUP_OPTIONAL)]
        public double MaxPrice { get; set; }        

        [DataMember]
        [OzA_Form("AttemptEnabled", Label = "", LabelPosition = OzA.LabelPosition.After, After = "Limit attempts", Description = "Total number of attempts made to send out the message regardless of the provider used.", TabPage = "General", GroupBox = GROUP_OPTIONAL)]
        public bool AttemptEnabled { get; set; }

        /// <summary>
        /// The validator accepts 0 to int.MaxValue; the value is sent only while AttemptEnabled is
        /// true.
        /// </summary>
        [DataMember]
        [OzA_Form("Attempt", Label = "Max attempts", TabPage = "General", GroupBox = GROUP_OPTIONAL)]
        [OzA_Validator(typeof(OzValidator_Numeric), Parameters = new object[] { 0, int.MaxValue })]
        public int Attempt { get; set; }


        [OzA_Form("SmsServiceUrl", Visibility = OzVisibility.Hidden)]
        public override string SmsServiceUrl
        {
            // Recomputed on every read. Example: AccountSid AC1 gives a path ending in
            // Accounts/AC1/Messages.json. A null AccountSid puts the literal text {AccountSid} in
            // the path. Writes are discarded.
            get { return "https://api.twilio.com/2010-04-01/Accounts/" + (AccountSid ?? "{AccountSid}") + "/Messages.json"; }
            set { }
        }

        [OzA_Form("DataFormat", Visibility = OzVisibility.Hidden)]
        public override OzHttpContentType DataFormat
        {
            // URL-encoded form data rather than JSON, so DataFields become form fields.
            get { return OzHttpContentType.UrlEncoded; }
            set { }
        }

        Dictionary<string, string> _dataFields;
        [OzA_Form("DataFields", Visibility = OzVisibility.Hidden)]
        public override Dictionary<string, string> DataFields
        {
            // Built once on first read and reused. OzP_Twilio copies it before adding the optional
            // fields, so the cached dictionary keeps only Body, From and To.
            get 
            {
                if (_dataFields != null)
                    return _dataFields;

                _dataFields = new Dictionary<string, string>(3);

                // The values come from OzDataField.EnumToKeyword, not from literal strings as in
                // the Telnyx config.
                _dataFields.Add("Body", OzDataField.EnumToKeyword(OzDataFieldEnum.MessageData));
                _dataFields.Add("From", OzDataField.EnumToKeyword(OzDataFieldEnum.Originator));
                _dataFields.Add("To", OzDataField.EnumToKeyword(OzDataFieldEnum.Recipient));
                return _dataFields;
            }
            set { }
        }


        [OzA_Form("CustomPostData", Visibility = OzVisibility.Hidden)]
        public override string CustomPostData { get; set; }

        [OzA_Form("HttpBasicAuthUsername", Visibility = OzVisibility.Hidden)]
        public override string HttpBasicAuthUsername { get { return AccountSid??"{AccountSid}"; } set { } }//AccountSid


        [OzA_Form("HttpBasicAuthPassword", Visibility = OzVisibility.Hidden)]
        public override string HttpBasicAuthPassword { get { return AuthToken??"{AuthToken}"; } set { } }//AuthToken



        [OzA_Form("HttpHeaders", Visibility = OzVisibility.Hidden)]
        public override Dictionary<string, string> HttpHeaders { get; set; }


        [OzA_Form("SubmitReferenceFieldName", Visibility = OzVisibility.Hidden)]
        public override string SubmitReferenceFieldName
        {
            get { return "sid"; }
            set { }
        }


        [OzA_Form("StatusCodeValidationEnabled", Visibility = OzVisibility.Hidden)]
        public override bool StatusCodeValidationEnabled
        {
            // Off here; OzP_Twilio requires status Created itself.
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
                // Built once with two entries, "error_code" and "error_message", both holding the
                // value "null". OzP_Twilio likewise treats a null "error_message" as success.
                if (_responseFields != null)
                    return _responseFields;

                _responseFields = new(2);
                _responseFields.Add("error_code", "null");
                _responseFields.Add("error_message", "null");

                return _responseFields;
            }
            set { }
        }
        
        [OzA_Form("PhoneNumberManagementOriginator", Visibility = OzVisibility.Hidden)]
        public override OzPhoneNumberManagement PhoneNumberManagementOriginator
        {
            // KeepOriginalAddress on both sides, so addresses are sent unchanged.
            get { return OzPhoneNumberManagement.KeepOriginalAddress; }
            set { }
        }


        [OzA_Form("PhoneNumberManagementRecipient", Visibility = OzVisibility.Hidden)]
        public override OzPhoneNumberManagement PhoneNumberManagementRecipient
        {
            get { return OzPhoneNumberManagement.KeepOriginalAddress; }
            set { }
        }        

        public string Name => "Twilio client";
    }
}
