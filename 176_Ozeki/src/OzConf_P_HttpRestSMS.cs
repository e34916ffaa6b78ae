/*
 * Holds the serialized settings of the HTTP REST SMS protocol layer: service URL and data format,
 * the POST data fields or a custom body, basic authentication, extra headers, response checks,
 * request timeout, phone number formatting, and nested proxy and HTTPS client settings. Every
 * property is a DataContract member, and its OzA_Form attribute places it on the General, Advanced
 * or Response tab inside a group box named by the constants. Defaults are filled only for a newly
 * created object: InitLoadedOrCreated runs the base initialization and then the virtual
 * InitLoadedOrCreated2, which sets values only when the action is Created. Subclasses extend the
 * defaults by overriding InitLoadedOrCreated2, since the outer method is sealed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qio;
using QWeb;
using QUpnp;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki", Name = "OzConf_P_HttpRestSMS")]
    public class OzConf_P_HttpRestSMS : OzConf_P
    {
        #region Constants
        /// <summary>
        /// Shared Order value for the Advanced-tab fields; CanLogCommunication uses 1001 so it
        /// sorts after them.
        /// </summary>
        private const int ORDER_ADVANCED_TAB = 800;
        /// <summary>
        /// Group box captions; properties that pass the same constant as GroupBox end up in the
        /// same box.
        /// </summary>
        private const string GROUP_DATA_FIELDS = "Data fields";

        private const string GROUP_CUSTOM_POST_DATA = "Custom POST data";

        private const string GROUP_HTTP_AUTH = "HTTP authentication";

        private const string GROUP_HTTP_HEADERS = "HTTP headers";

        private const string TAB_RESPONSE = "Response";

        private const string GROUP_SUBMIT_REFERENCE = "Submit reference";

        private const string GROUP_RESPONSE_VALIDATION = "Response validation";

        private const string GROUP_SERVICE_URL = "Service URL";

        private const string GROUP_PHONE_NUMBER_MANAGEMENT = "Phone number management";


        #endregion

        #region Properties
        
        /// <summary>
        /// Serialized but has no form attribute, so it is not edited on the form; a new object
        /// starts with an empty string.
        /// </summary>
        [DataMember]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Overrides the base flag only to give it a checkbox on the Advanced tab in a hidden "Log
        /// level" group.
        /// </summary>
        [DataMember]
        [OzA_Form("CanLogCommunication", Order = 1001, Label = "", After = "Log communication at HTTP protocol layer",
           LabelPosition = OzA.LabelPosition.Before, TabPage = "Advanced", GroupBox = "Log level", GroupBoxHidden = true)]
        public override bool CanLogCommunication { get; set; }

        [DataMember]
        [OzA_Form("HttpsClient", Order = ORDER_ADVANCED_TAB)]
        public OzConf_HttpsClient HttpsClient { get; set; }

        [DataMember]
        [OzA_Form("Proxy", Order = ORDER_ADVANCED_TAB)]
        public OzConf_Proxy Proxy { get; set; }

        #region General tab
        /// <summary>
        /// Each key is a field name sent in the POST data and each value is a keyword or custom
        /// text; a new object starts with From, To and Text mapped to the originator, recipient and
        /// message keywords.
        /// </summary>
        [DataMember]
        [OzA_Form("DataFields", Type = typeof(OzGPC_DataFieldCollection),
            CSSLabel = @"display:none;",
            Description = "Please specify the data fields to be sent to the SMS service provider in a HTTP POST request. The POST data will be formatted according to the specified data format.",
            TabPage = "General", GroupBox = GROUP_DATA_FIELDS)]
        public virtual Dictionary<string, string> DataFields { get; set; }

        /// <summary>
        /// Free-text body edited in a text area; its form description tells the user that filling
        /// it disables the Data fields input on the General tab.
        /// </summary>
        [DataMember]
        [OzA_Form("CustomPostData", Order = ORDER_ADVANCED_TAB, Type = typeof(OzGPC_TextArea),
            Label = "Custom POST data", LabelPosition = OzA.LabelPosition.Before,
            Description = "It is possible to use custom POST data sent in a web request. You can configure both JSON and URL encoded data here with the usage of keywords. The keywords will be automatically encoded according to the specified data format. If this text area is filled, the 'Data fields' field in the 'General' tab will be disabled.",
            TabPage = "Advanced", GroupBox = GROUP_CUSTOM_POST_DATA, GroupBoxHidden = true)]
        public virtual string CustomPostData { get; set; }
        #endregion

        #region Advanced tab
        /// <summary>
        /// Shares the HTTP authentication group with the password; both start as empty strings on a
        /// new object.
        /// </summary>
        [DataMember]
        [OzA_Form("HttpBasicAuthUsername", Order = ORDER_ADVANCED_TAB, InitParameters = new object[] { "", "", "Username" },
            TabPage = "Advanced", Label = "Username", GroupBox = GROUP_HTTP_AUTH, GroupBoxHidden = true,
            Description = "Some HTTP server operators will require you to use HTTP Basic authentication. If this is your case, please setup the HTTP username and password.")]
        public virtual string HttpBasicAuthUsername { get; set; }

        /// <summary>
        /// Edited through a password box; the group box is the same as the username's.
        /// </summary>
        [DataMember]
        [OzA_Form("HttpBasicAuthPassword", Order = ORDER_ADVANCED_TAB, Type = typeof(OzGPC_PasswordBoxSimple),
            InitParameters = new object[] { "Password" }, TabPage = "Advanced", Label = "Password", GroupBox = GROUP_HTTP_AUTH)]
        public virtual string HttpBasicAuthPassword { get; set; }
        #endregion

        /// <summary>
        /// Edited as header name and value pairs with ":" as separator; InitLoadedOrCreated2 does
        /// not assign it, so a new object gets no headers from this class.
        /// </summary>
        [DataMember]
        [OzA_Form("HttpHeaders", Order = ORDER_ADVANCED_TAB, Type = typeof(OzGPC_DictionaryEditorV2<string, string>),
            CSSLabel = @"display:none;", InitParameters = new object[] { "Header", "Header name", "Header value", ":" },
            TabPage = "Advanced", GroupBox = GROUP_HTTP_HEADERS, GroupBoxHidden = true,
            Description = "Please enter the HTTP header fields to be used in the request sent to the SMS service provider.")]
        public virtual Dictionary<string, string> HttpHeaders { get; set; }

        #region Response tab
        /// <summary>
        /// A dotted path into the JSON response, for example response.id, naming the field that
        /// holds the message's reference ID.
        /// </summary>
        [DataMember]
        [OzA_Form("SubmitReferenceFieldName", Type = typeof(OzGPC_TextBox), InitParameters = new object[] { "", "", "Field name" },
            Description = "Please specify the JSON data field name which contains the reference ID of the SMS.",
            CSSLabel = "margin-right:2px;", Popup = "Use the dot sign for member access (e.g. response.id).",
            Label = "Submit reference", TabPage = "Response", GroupBox = GROUP_SUBMIT_REFERENCE)]
        public virtual string SubmitReferenceFieldName { get; set; }


        /// <summary>
        /// Turned on for a new object, so error status codes count as failed sends by default.
        /// </summary>
        [DataMember]
        [OzA_Form("StatusCodeValidationEnabled", Label = "", After = "Enable status code validation",
            TabPage = "Response", GroupBox = GROUP_RESPONSE_VALIDATION, Popup = "If the a HTTP response code represents an error (e.g. 401), the message sending will be rejected.",
            Description = "Check in if only success status code can be treated as a successful request.")]
        public virtual bool StatusCodeValidationEnabled { get; set; }

        /// <summary>
        /// Off by default; when on, the name and value pairs in ResponseFields are the conditions a
        /// successful JSON response must match, per the form description.
        /// </summary>
        [DataMember]
        [OzA_Form("ResponseFieldValidationEnabled", TabPage = "Response", GroupBox = GROUP_RESPONSE_VALIDATION,
            Label = "", After = "Enable response field validation",
            Popup = "Use the dot sign for member access (e.g. response.success).",
            Description = "Conditions can be set to validate the JSON API response of SMS service provider. Specify which fields should contain what value in case of a successful response.")]
        public virtual bool ResponseFieldValidationEnabled { get; set; }
        /// <summary>
        /// Edited as field and value pairs with "=" as separator; not assigned among the defaults.
        /// </summary>
        [DataMember]
        [OzA_Form("ResponseFields", TabPage = "Response", GroupBox = GROUP_RESPONSE_VALIDATION, CSSLabel = @"display:none;", 
            Type = typeof(OzGPC_DictionaryEditorV2<string, string>),
            InitParameters = new object[] { "Field", "Field name", "Field value", "=" })]
        public virtual Dictionary<string, string> ResponseFields { get; set; }

        #endregion

        #region General tab
        /// <summary>
        /// The negative orders (-10 and -9) put the URL and the data format ahead of other
        /// General-tab items with higher order values; the NotEmpty validator rejects an empty URL
        /// on the form.
        /// </summary>
        [DataMember]
        [OzA_Form("SmsServiceUrl", Order = -10, Type = typeof(OzGPC_TextArea),
            LabelPosition = OzA.LabelPosition.Before,
            Label = "URL of SMS service", InitParameters = new object[] { "", "", "", 2, 35 },
            CSSStyle = "width:100%;",
            Description = "Please enter the URL of the SMS service and the data format to use when connecting to it.",
            TabPage = "General", GroupBox = GROUP_SERVICE_URL)]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        public virtual string SmsServiceUrl { get; set; }

        /// <summary>
        /// Content type of the POST data; a new object uses JSON.
        /// </summary>
        [DataMember]
        [OzA_Form("DataFormat", Order = -9, Type = typeof(OzGPC_ComboBox_Enum<OzHttpContentType>),
            CSSStyle = "width:100%;", LabelPosition = OzA.LabelPosition.Before,
            Label = "Data format to use",
            TabPage = "General", GroupBox = GROUP_SERVICE_URL)]
        public virtual OzHttpContentType DataFormat { get; set; }

        #endregion

        /// <summary>
        /// Measured in seconds, shown with a "sec." suffix; a new object uses 10.
        /// </summary>
        [DataMember]
        [OzA_Form("RequestTimeoutInSec", Popup = "If no response is received from the remote HTTP server after this period, the request is interrupted, and handled as failed delivery.",
            Label = "Request timeout",
            TabPage = "Advanced", GroupBox = GROUP_SERVICE_URL, CSSStyle = "width: 50px;", GroupBoxHidden = true, Order = ORDER_ADVANCED_TAB, After = "sec.")]
        public int RequestTimeoutInSec { get; set; }

        /// <summary>
        /// Chooses how the originator number is formatted before it replaces the Sender ID keyword.
        /// </summary>
        [DataMember]
        [OzA_Form("PhoneNumberManagementOriginator", Label = "Sender ID",
            TabPage = "Advanced", GroupBoxHidden = true, GroupBox = GROUP_PHONE_NUMBER_MANAGEMENT, Type = typeof(OzGPC_ComboBox_Enum<OzPhoneNumberManagement>),
            CSSStyle = "width:100%;",
            Order = ORDER_ADVANCED_TAB, Description = "You can override the format of the phone number used to replace the 'Sender ID' and 'Recipient' keywords.<br>By default, the system removes the international prefix from the beginning of the phone number.")]
        public virtual OzPhoneNumberManagement PhoneNumberManagementOriginator { get; set; }

        /// <summary>
        /// Same choice for the Recipient keyword, shown in the same phone number group.
        /// </summary>
        [DataMember]
        [OzA_Form("PhoneNumberManagementRecipient", Label = "Recipient",
            TabPage = "Advanced", GroupBoxHidden = true, GroupBox = GROUP_PHONE_NUMBER_MANAGEMENT, Type = typeof(OzGPC_ComboBox_Enum<OzPhoneNumberManagement>),
            CSSStyle = "width:100%;",
            Order = ORDER_ADVANCED_TAB)]
        public virtual OzPhoneNumberManagement PhoneNumberManagementRecipient { get; set; }

        #endregion

        #region Construction and initializing methods

        /// <summary>
        /// The default constructor passes the fixed display name to the named constructor.
        /// </summary>
        public OzConf_P_HttpRestSMS()
            : this("HTTP REST SMS client")
        {
        }

        /// <summary>
        /// Lets subclasses supply their own name to the base configuration.
        /// </summary>
        protected OzConf_P_HttpRestSMS(string name)
            : base(name)
        {
        }
        /// <summary>
        /// Sealed so a subclass cannot skip the base initialization; base defaults are applied
        /// first, then InitLoadedOrCreated2.
        /// </summary>
        protected sealed override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);

            this.InitLoadedOrCreated2(createAction);
        }

        protected virtual void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            // Only a freshly created object gets defaults; for any other action this method leaves
            // the properties as they are.
            if (createAction == OzCreateAction.Created)
            {
                PhoneNumber = "";
                // The default URL points to the local machine over HTTPS on port 9511.
                SmsServiceUrl = "https://127.0.0.1:9511/api";
                DataFormat = OzHttpContentType.Json;
                RequestTimeoutInSec = 10;

                // Each default value is produced by OzDataField.EnumToKeyword, the same mapping
                // the data field editor uses to turn its combo box choice back into text.
                DataFields = new Dictionary<string, string>();
                DataFields.Add("From", OzDataField.EnumToKeyword(OzDataFieldEnum.Originator));
                DataFields.Add("To", OzDataField.EnumToKeyword(OzDataFieldEnum.Recipient));
                DataFields.Add("Text", OzDataField.EnumToKeyword(OzDataFieldEnum.MessageData));

                HttpBasicAuthUsername = "";
                HttpBasicAuthPassword = "";

                ResponseFieldValidationEnabled = false;
                // Status code checking starts enabled while response field checking starts
                // disabled.
                StatusCodeValidationEnabled = true;

                // Creates the nested proxy and HTTPS settings so they are not null on a new
                // object.
                Proxy = new OzConf_Proxy();
                HttpsClient = new OzConf_HttpsClient();
            }
        }
        #endregion


        #region Overrides

        /// <summary>
        /// Not a DataMember, so this constant name is not serialized.
        /// </summary>
        public string Name { get { return "HTTP REST SMS client"; } }
        
        #endregion
    }
}
