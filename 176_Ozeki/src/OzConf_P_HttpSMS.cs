/*
 * Serializable settings of an HTTP SMS client: submit URLs and optional request bodies for text,
 * Unicode and binary messages, polling of a download URL, status report URLs, request method,
 * timeout, content type, headers, authentication, HTTPS client and proxy settings, and the sender
 * ID policy. Form attributes place each field on a tab page and in a group box. When the object is
 * first created, InitLoadedOrCreated blanks the credentials and phone number and then calls
 * CreateDefaultURLValues to fill in URLs, timings and nested objects. Loaded objects keep their
 * stored values.
 */
using System;
using Ozeki;
using Ozeki.Gui.Common.WinForms.Controls.GridPropertyControl;
using System.Collections.Generic;
using Ozeki.Common;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// Configuration parameters of the HTTP SMS client.
	/// </summary>
	[DataContract(Name = "OzConf_P_HttpSMS", Namespace = "Ozeki")]
    public class OzConf_P_HttpSMS : OzConf_P
    {
        /// <summary>
        /// Tab page and group box names. Of these, TABPAGE_ADVANCED is referenced by the HTTP
        /// option fields below.
        /// </summary>
        private const string TABPAGE_HTTP = "HTTP";
        private const string TABPAGE_Polling = "Polling";
        private const string TABPAGE_ADVANCED = "Advanced";
        
        private const string GROUPBOX_FORWARD = "Forward";
        private const string GROUPBOX_POLLING = "Polling";
        private const string GROUPBOX_STATUS = "Status";
        private const string GROUPBOX_HTTP_OPTIONS = "HTTP options";

        /// <summary>
        /// HTTP Url to be called to submit a plain text SMS
        /// </summary>
        [DataMember]
        [OzA_Form("URL_Forward_Text_Gsm7",
               GroupBox = "Text messages",
               TabPage = "General",
               LabelPosition = OzA.LabelPosition.Above,
               Type = typeof(OzGPC_TextArea_3Lines),
               Label = "HTTP URL to be called to submit a plain text SMS",
            CSSStyle = "width: 100%; resize: vertical;")]
        public string URL_Forward_Text_Gsm7 { get; set; }

        /// <summary>
        /// This field has no form attribute of its own. It is edited through the TelephoneNumber
        /// property of OzConf_C_SMSClient_Http, which reads and writes it, and it is set to empty
        /// on creation.
        /// </summary>
        [DataMember]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Paired with HttpBasicAuthPassword in the hidden "HTTP authentication" group on the
        /// Advanced tab. It is set to an empty string when the object is created.
        /// </summary>
        [OzA_Form("HttpBasicAuthUsername",
                   Type = typeof(OzGPC_TextBox),
                   InitParameters = new object[] { "", "", "Username" },
                   Label = "Username",
                   Description = "Some HTTP server operators will require you to use HTTP Basic authentication. If this is your case, please setup the HTTP username and password.",
                   TabPage = "Advanced",
                   GroupBox = "HTTP authentication",
                   GroupBoxHidden = true
          )]
        [DataMember]
        public string HttpBasicAuthUsername { get; set; }

        /// <summary>
        /// Set to an empty string on creation. Besides the form field, it is also listed in the
        /// "Connection" section of the details control table.
        /// </summary>
        [OzA_Form("HttpBasicAuthPassword",
                   Type = typeof(OzGPC_PasswordBoxSimple),
                   InitParameters = new object[] { "Password" },
                   Label = "Password",
                   TabPage = "Advanced",
                   GroupBox = "HTTP authentication")]
        [OzA_Details_ControlTable(Section = "Connection", Label = "SSL", Type = typeof(OzGPC_CheckboxIndication))]
        [DataMember]
        public string HttpBasicAuthPassword { get; set; }

        /// <summary>
        /// Custom headers are edited as key/value pairs. CreateDefaultURLValues does not assign
        /// this dictionary, so it keeps whatever value it had when the object was created or
        /// loaded.
        /// </summary>
        [OzA_Form("RequestHeaders",
          Label = "HTTP request headers", // label
          CSSLabel = "display:none;", // hide label
          Description = "You can customize the HTTP request headers that will be applied to every HTTP request.",
          Type = typeof(OzGPC_DictionaryEditorV2<string, string>),
          InitParameters = new Object[] { "Header", "Key", "Value", ":" },
          TabPage = "Advanced",
          GroupBox = "Request headers",
          GroupBoxHidden = true)]
        [DataMember]
        public Dictionary<string, string> RequestHeaders { get; set; }

        /// <summary>
        /// Optional request body for plain text messages. Its popup tells the user that a filled-in
        /// body means an HTTP POST is used.
        /// </summary>
        [OzA_Form("Body_Forward_Text_Gsm7",
                    Label = "",
                    GroupBox = "Text messages",
                    TabPage = "General",
                    LabelPosition = OzA.LabelPosition.Above,
                    Type = typeof(OzGPC_TextArea_2Lines),
                    Description = "Body of the request",
                    Popup = "If filled in HTTP POST will be used",
         CSSStyle = "width: 100%; resize: vertical;")]
        [DataMember]
        public string Body_Forward_Text_Gsm7 { get; set; }

        /// <summary>
        /// The form key differs from the property name; the value is stored under the property
        /// name. The default is true.
        /// </summary>
        [OzA_Form("UrlEncode_Forward_Text_Gsm7",
                Label = "",
                GroupBox = "Text messages",
                TabPage = "General",
                LabelPosition = OzA.LabelPosition.Above,
                Type = typeof(OzGPC_CheckBox),
                After = "URL-encode body")]
        [DataMember]
        public bool UrlEncode_Body_Forward_Text_Gsm7 { get; set; }

        /// <summary>
        /// HTTP Url to be called to submit a unicode text SMS
        /// </summary>
        [DataMember]
        [OzA_Form("URL_Forward_Text_Unicode",
               GroupBox = "Unicode messages",
                TabPage = "SMS",
                GroupBoxHidden = true,
               LabelPosition = OzA.LabelPosition.Above,
               Type = typeof(OzGPC_TextArea_3Lines),
               Label = "HTTP URL to be called to submit a unicode text SMS",
            CSSStyle = "width: 100%; resize: vertical;")]
        public string URL_Forward_Text_Unicode { get; set; }

        /// <summary>
        /// The Unicode counterpart of Body_Forward_Text_Gsm7, shown on the SMS tab.
        /// </summary>
        [OzA_Form("Body_Forward_Text_Unicode",
                    Label = "",
                    GroupBox = "Unicode messages",
                    TabPage = "SMS",
                    LabelPosition = OzA.LabelPosition.Above,
                    Type = typeof(OzGPC_TextArea_2Lines),
                    Description = "Body of the request",
                    Popup = "If filled in HTTP POST will be used",
            CSSStyle = "width: 100%; resize: vertical;")]
        [DataMember]
        public string Body_Forward_Text_Unicode { get; set; }

        /// <summary>
        /// URL-encode switch for the Unicode body. The form key lacks "Body" while the stored name
        /// has it, and the default is true.
        /// </summary>
        [OzA_Form("UrlEncode_Forward_Text_Unicode",
                   Label = "",
                   GroupBox = "Unicode messages",
                   TabPage = "SMS",
                   LabelPosition = OzA.LabelPosition.Above,
                   Type = typeof(OzGPC_CheckBox),
                   After = "URL-encode body")]
        [DataMember]
        public bool UrlEncode_Body_Forward_Text_Unicode { get; set; }

        /// <summary>
        /// HTTP Url to be called to submit a binary SMS
        /// </summary>
        [DataMember]
        [OzA_Form("URL_Forward_Binary",
                    GroupBox = "Binary messages",
                    TabPage = "SMS",
                   GroupBoxHidden = true,
                    LabelPosition = OzA.LabelPosition.Above,
                    Type = typeof(OzGPC_TextArea_3Lines),
                    Label = "HTTP URL to be called to submit a binary SMS",
                    CSSStyle = "width: 100%; resize: vertical;")]
        public string URL_Forward_Binary { get; set; }

        /// <summary>
        /// Request body for binary messages, used together with URL_Forward_Binary.
        /// </summary>
        [OzA_Form("Body_Forward_Binary",
                    Label = "",
                    GroupBox = "Binary messages",
                    TabPage = "SMS",
                    LabelPosition = OzA.LabelPosition.Above,
                    Type = typeof(OzGPC_TextArea_2Lines),
                    Description = "Body of the request",
                    Popup = "If filled in HTTP POST will be used",
                    CSSStyle = "width: 100%; resize: vertical;")]
        [DataMember]
        public string Body_Forward_Binary { get; set; }

        /// <summary>
        /// URL-encode switch for the binary body; the default is true.
        /// </summary>
        [OzA_Form("UrlEncode_Forward_Binary",
          Label = "",
          GroupBox = "Binary messages",
          TabPage = "SMS",
          LabelPosition = OzA.LabelPosition.Above,
          Type = typeof(OzGPC_CheckBox),
          After = "URL-encode body")]
        [DataMember]
        public bool UrlEncode_Body_Forward_Binary { get; set; }

        /// <summary>
        /// Enable polling
        /// </summary>
        [DataMember]
        [OzA_Form("EnablePolling",
            Label = "",
            After = "Enable HTTP polling",
            LabelPosition = OzA.LabelPosition.Above,
            GroupBox = "Polling",
            TabPage = "Polling",
            GroupBoxHidden = true,
            Description = "A webpage can be checked periodically, and messages messages for submission can be downloaded. Messages found on the webpage will be sent as SMS.",
            BelowType = OzA.BelowType.UnderInput)]
        public bool EnablePolling { get; set; }

        /// <summary>
        /// Periodical polling interval
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("PollingPeriod",
            Label = "Polling period",
            Description = "Setup a time to issue HTTP requests to your server download new messages",
            GroupBox = "Polling",
            TabPage = "Polling",
            GroupBoxHidden = true,
            After = "sec.",
            CSSStyle = "width: 50px;")]
        public int PollingInterval { get; set; }

        /// <summary>
        /// HTTP URL to be called to get outgoing SMS
        /// </summary>
        [DataMember]
        [OzA_Form("URL_Polling",
            Label = "Download URL",
            GroupBox = "Polling",
            TabPage = "Polling",
            GroupBoxHidden = true,
            LabelPosition = OzA.LabelPosition.Above,
            Type = typeof(OzGPC_TextArea_2Lines),
            CSSStyle = "width: 100%; resize: vertical;")]
        public string URL_Polling { get; set; }

        /// <summary>
        /// Stored under the name given in DataMember rather than under the property name. Saved
        /// configurations are matched by that stored name, so it has to stay as written or existing
        /// settings of this flag will not load.
        /// </summary>
        [DataMember(Name = "EnabledStatuReporting")]
        [OzA_Form("EnabledStatusReporting",
            Label = "",
            TabPage = "Polling",
            GroupBox = "Status",
            GroupBoxHidden = true,
            Description = "Delivery reports provide information about what happened to a downloaded message.",
            After = "Enable status reporting",
            LabelPosition = OzA.LabelPosition.Above)]
        public bool EnabledStatusReporting { get; set; }

        /// <summary>
        /// HTTP URL to be called when a message is successfully submitted
        /// </summary>
        [DataMember]
        [OzA_Form("URL_Report_Submitted",
            Label = "Successful submit",
            LabelPosition = OzA.LabelPosition.Above,
            TabPage = "Polling",
            GroupBox = "Status",
            Type = typeof(OzGPC_TextArea),
            CSSStyle = "width: 100%; resize: vertical;",
            Popup = "HTTP URL to be called when a message is successfully submitted")]
        public string URL_Report_Submitted { get; set; }

        /// <summary>
        /// The default differs from URL_Report_Submitted only in its state value.
        /// </summary>
        [DataMember]
        [OzA_Form("URL_Report_Delivered",
            TabPage = "Polling",
            GroupBox = "Status",
            Label = "Successful delivery",
            LabelPosition = OzA.LabelPosition.Above,
            Type = typeof(OzGPC_TextArea),
            CSSStyle = "width: 100%; resize: vertical;",
            Popup = "HTTP URL to be called when a message is successfully delivered to the handset:")]
        public string URL_Report_Delivered { get; set; }

        /// <summary>
        /// The default adds an $errormessage token to the query string, on top of the tokens used
        /// in the other two report URLs.
        /// </summary>
        [DataMember]
        [OzA_Form("URL_Report_Error",
            TabPage = "Polling",
            GroupBox = "Status",
            Label = "Delivery error",
            LabelPosition = OzA.LabelPosition.Above,
            Type = typeof(OzGPC_TextArea),
            CSSStyle = "width: 100%; resize: vertical;",
            Description = "HTTP URL to be called in case of message delivery errors")]
        public string URL_Report_Error { get; set; }

        /// <summary>
        /// The form key "RequestMethod" differs from the property name. CreateDefaultURLValues does
        /// not set this field, so a new object keeps the enum's default value.
        /// </summary>
        [OzA_Form("RequestMethod",
                    Label = "HTTP request method",
                    Description = "HTTP requests can be sent as GET or POST requests. Please select your preferred request method.",
                    TabPage = TABPAGE_ADVANCED,
                    GroupBox = "HTTP options",
                    Type = typeof(OzGPC_ComboBox_Enum<OzWebRequestMethod>))]
        [DataMember]
        public OzWebRequestMethod HTTPRequestMethod { get; set; }

        /// <summary>
        /// HTTP Request timeout. Interrupt HTTP request after the specified number of seconds, if there is no response received from the remote server
        /// </summary>
        [DataMember]
        [OzA_Form("HTTPRequestTimeout",
                    GroupBoxHidden = true,
                    Label = "Request timeout",
                    TabPage = TABPAGE_ADVANCED,
                    GroupBox = "HTTP options",
                    Popup = "If no response is received from the remote HTTP Server after this period, the request is interrupted, and handled as failed delivery.",
                    After = "sec.",
                    CSSStyle = "width: 50px;")]
        public int RequestTimeout { get; set; }

        /// <summary>
        /// HTTP POST data type
        /// </summary>
        [DataMember]
        [OzA_Form("PostDataContentType",
            GroupBoxHidden = true,
                    Description = "If you select POST as the HTTP request method, please provide the content type header to be used in the HTTP POST requests",
                    Label = "POST content type",
                    TabPage = TABPAGE_ADVANCED,
                    GroupBox = "HTTP options",
                    Type = typeof(OzGPC_TextArea_2Lines),
                    LabelPosition = OzA.LabelPosition.Above,
                    CSSStyle = "width: 100%; resize: vertical;")]
        public string POSTContentType { get; set; }

        /// <summary>
        /// HTTPS client configuration, if backed by SSL/TLS security.
        /// </summary>
        [DataMember]
        [OzA_Form("HttpsClient")]
        public OzConf_HttpsClient HttpsClient { get; set; }

        /// <summary>
        /// Proxy settings shown as a nested form. A fresh instance is created by
        /// CreateDefaultURLValues.
        /// </summary>
        [DataMember]
        [OzA_Form("Proxy")]
        public OzConf_Proxy Proxy { get; set; }

        /// <summary>
        /// Enables logging of the communication at HTTP protocol layer.
        /// </summary>
        [DataMember]
        [OzA_Form("CanLog",
        Label = "",
        LabelPosition = OzA.LabelPosition.Above,
        Order = 1001,
        After = "Log communication at HTTP protocol layer",
          TabPage = "Advanced",
          GroupBox = "Log level",
          GroupBoxHidden = true)]
        public override bool CanLogCommunication { get; set; }

        /// <summary>
        /// The sender ID policy is chosen from the enum in a combo box on the SMS tab;
        /// CreateDefaultURLValues leaves it at the enum's default value.
        /// </summary>
        [DataMember]
        [OzA_Form("SenderAddressPolicy",
            Type = typeof(OzGPC_ComboBox_Enum<SenderAddressPolicyType>),
            Label = "Policy",
            GroupBox = "Sender ID",
            TabPage = "SMS",
            CSSStyle = "width:100%")]
        public SenderAddressPolicyType SenderAddressPolicy { get; set; }

        /// <summary>
        /// The base class receives its display name here. All other defaults are set through
        /// InitLoadedOrCreated rather than in the constructor.
        /// </summary>
        public OzConf_P_HttpSMS() : base("Http SMS client")
        {
        }

        /// <summary>
        /// This function is called once on object creation, to provide the actual object an opportunity to auto-generate object configuration parameters.
        /// If not overridden, the base class configuration will be used.
        /// </summary>
        /// <param name="createAction">Should be checked to decide whether auto-generated settings are needed, or they were prepared earlier, during a temporary copy before setup.</param>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            // We are asked to generate defaults: maybe clipboard copy or brand new object
            base.InitLoadedOrCreated(createAction);
            // Only a newly created object gets defaults; a loaded one keeps its deserialized
            // values, which would otherwise be overwritten with sample URLs and empty credentials.
            if (createAction == OzCreateAction.Created)
            {
                HttpBasicAuthUsername = string.Empty;
                HttpBasicAuthPassword = string.Empty;
                PhoneNumber = string.Empty;
                CreateDefaultURLValues();
            }
        }

		/// <summary>
		/// Fills the fields with default values.
		/// </summary>
		public void CreateDefaultURLValues()
		{
			// The default targets a local address. The $-prefixed tokens such as $originator,
			// $recipient and $messagedata are stored in the string exactly as written.
			URL_Forward_Text_Gsm7 = "http://127.0.0.1/sms/incoming.php?sender=$originator&receiver=$recipient&msgdata=$messagedata&msgid=$messageid";
			// Unicode submission starts with no URL.
			URL_Forward_Text_Unicode = "";
			// Like the other parameters, the DCS parameter here is joined with "&", so "DCS"
			// is a separate query parameter after the UDH value.
			URL_Forward_Binary = "http://127.0.0.1/sms/incoming.php?sender=$originator&receiver=$recipient&UD=$ud&UDH=$udh&DCS=$dcs&pid=$PID";
			// The default download URL for polling. Polling itself stays off because EnablePolling
			// is not set here.
			URL_Polling = "http://127.0.0.1/sms/outgoing.php";
            // In seconds, as the form's "sec." suffix shows, so a new connection polls every 10
            // seconds once polling is enabled.
            PollingInterval = 10;
            // The three report URLs share one script path and one set of tokens and differ in
            // their state value: deliveredtonetwork, deliveredtohandset and deliveryerror.
            URL_Report_Submitted = "http://127.0.0.1/sms/outgoingstat.php?state=deliveredtonetwork&sender=$originator&receiver=$recipient&msgdata=$messagedata&recvtime=$receivedtime&msgid=$messageid";
			URL_Report_Delivered = "http://127.0.0.1/sms/outgoingstat.php?state=deliveredtohandset&sender=$originator&receiver=$recipient&msgdata=$messagedata&recvtime=$receivedtime&msgid=$messageid";
			URL_Report_Error = "http://127.0.0.1/sms/outgoingstat.php?state=deliveryerror&errormessage=$errormessage&sender=$originator&receiver=$recipient&msgdata=$messagedata&recvtime=$receivedtime&msgid=$messageid";
			// Timeout in seconds, matching the form's "sec." suffix.
			RequestTimeout = 10;
			// Form-encoded content type to match the URL-encode flags, which default to true just
			// below.
			POSTContentType = "application/x-www-form-urlencoded";
            UrlEncode_Body_Forward_Text_Gsm7 = true;
            UrlEncode_Body_Forward_Text_Unicode = true;
	        UrlEncode_Body_Forward_Binary = true;
            // Nested objects are created only here, so an object that never passed through this
            // method keeps whatever Proxy and HttpsClient it had.
            Proxy = new OzConf_Proxy();
            HttpsClient = new OzConf_HttpsClient();
        }
        /// <summary>
        /// A fixed display string, separate from the name passed to the base constructor.
        /// </summary>
        public string Name { get { return "Http SMS Client."; } }
	}
}
