/*
 * Holds the persisted settings of the MTN Cameroon ParlayX driver and describes how each one
 * appears on its three-tab form. OzC_DriverMtnCameroon reads these properties through ConfigOfImpl
 * each time it builds a request, so edited credentials and URLs reach the next request. The
 * listener base addresses are reapplied when the connection is added, loaded or updated, and the
 * polling intervals are applied on each connect. Init gives a new object its default URLs and
 * modes.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki", Name = "OzConf_DriverMtnCameroon")]
    [OzA_NiceTypeName("Driver MtnCameroon")]
    [OzA_Icon("OzServiceConfig_icon.svg")]
    public class OzConf_DriverMtnCameroon : OzConf_C
    {
        #region ------------------------------ [FORM] ------------------------------

        /// <summary>
        /// These tab and group-box strings are display text, and each OzA_Form attribute below
        /// names them to place its field.
        /// </summary>
        private const string TABPAGE_GENERAL = "General";

        #region ---------- [TABPAGE: GENERAL] ----------

        //Groupboxes
        private const string GROUPBOX_URL_SETTINGS = "URL settings";
        private const string GROUPBOX_CREDENTIALS = "Credentials";

        #endregion

        private const string TABPAGE_SMS_NOTIFICATION = "SMS notificaton";

        #region ---------- [TABPAGE: SMS NOTIFICATION] ----------

        //Groupboxes
        private const string GROUPBOX_STARTSMSNOTIFICATION_REQUEST = "Start Sms Notification Request";
        private const string GROUPBOX_GET_RECEIVED_SMS_SETTINGS = "Get Received SMS settings";

        #endregion

        #region ---------- [TABPAGE: SEND SMS] ----------

        private const string TABPAGE_SEND_SMS = "Send SMS";

        //Groupboxes
        private const string GROUPBOX_SEND_SMS_SETTINGS = "Send SMS settings";
        private const string GROUPBOX_ADDITIONAL_PARAMETERS = "Additional parameters";

        #endregion

        #region ---------- [TABPAGE: GENERAL] ----------

        #region URL settings

        /// <summary>
        /// Target URL of both the startSmsNotification and the stopSmsNotification requests.
        /// </summary>
        [DataMember]
        [OzA_Form("tbSmsNotificationUrl", TabPage = TABPAGE_GENERAL, GroupBox = GROUPBOX_URL_SETTINGS,
            Label = "SMS Notification Service URL", Type = typeof(OzGPC_TextArea_2Lines), LabelPosition = OzA.LabelPosition.Before,
            Description = "Please specify the URLs correlating with your connection.")]
        public string SMSNotificationServiceURL { get; set; }

        /// <summary>
        /// Polled by getReceivedSms on the timer set from SMSMessagesCheckingTimeLimit, with
        /// RegistrationIdentifier in the body.
        /// </summary>
        [DataMember]
        [OzA_Form("tbGetReceivedSmsUrl", TabPage = TABPAGE_GENERAL, GroupBox = GROUPBOX_URL_SETTINGS,
            Label = "Get Received SMS URL", Type = typeof(OzGPC_TextArea_2Lines), LabelPosition = OzA.LabelPosition.Before)]
        public string GetReceivedSMSURL { get; set; }

        /// <summary>
        /// Used for sendSms and also for every getSmsDeliveryStatus query made in Get mode.
        /// </summary>
        [DataMember]
        [OzA_Form("tbSendSmsUrl", TabPage = TABPAGE_GENERAL, GroupBox = GROUPBOX_URL_SETTINGS,
            Label = "Send SMS URL", Type = typeof(OzGPC_TextArea_2Lines), LabelPosition = OzA.LabelPosition.Before)]
        public string SendSMSURL { get; set; }

        /// <summary>
        /// Used twice: as the base address of the incoming-message listener, and as the endpoint
        /// given to the operator in startSmsNotification.
        /// </summary>
        [DataMember]
        [OzA_Form("tbIncomingMessageUrl", TabPage = TABPAGE_GENERAL, GroupBox = GROUPBOX_URL_SETTINGS,
            Label = "Notify SMS Reception URL", Type = typeof(OzGPC_TextArea_2Lines), LabelPosition = OzA.LabelPosition.Before)]
        public string NotifySMSReceptionURL { get; set; }

        /// <summary>
        /// Only sets the base address of the delivery-receipt listener, because the receipt
        /// endpoint sent with each message comes from DeliveryStatusURL.
        /// </summary>
        [DataMember]
        [OzA_Form("tbDeliveryReceiptUrl", TabPage = TABPAGE_GENERAL, GroupBox = GROUPBOX_URL_SETTINGS,
            Label = "Notify SMS Delivery Receipt URL", Type = typeof(OzGPC_TextArea_2Lines), LabelPosition = OzA.LabelPosition.Before)]
        public string NotifySMSDeliveryReceiptURL { get; set; }

        #endregion

        #region Credentials

        /// <summary>
        /// Sent as is in every request header, and also hashed together with SPPassword.
        /// </summary>
        [DataMember]
        [OzA_Form("tbSpId", TabPage = TABPAGE_GENERAL, GroupBox = GROUPBOX_CREDENTIALS,
            Label = "SP ID",
            Description = "Please specify the credentials associated with your account at the provider. Most of these settings are present in the SOAP Header of the request.")]
        public string SPID { get; set; }

        /// <summary>
        /// Never sent itself: the header carries the MD5 of SPID, this password and the 14-digit
        /// timestamp as 32 uppercase hex characters. Characters outside ASCII are hashed as '?'.
        /// </summary>
        [DataMember]
        [OzA_Form("tbSpPassword", Type = typeof(OzGPC_PasswordBoxSimple), TabPage = TABPAGE_GENERAL,
            Label = "SP Password", GroupBox = GROUPBOX_CREDENTIALS)]
        public string SPPassword { get; set; }

        /// <summary>
        /// Copied unchanged into every request header.
        /// </summary>
        [DataMember]
        [OzA_Form("tbServiceId", TabPage = TABPAGE_GENERAL, GroupBox = GROUPBOX_CREDENTIALS,
            Label = "Service ID")]
        public string ServiceID { get; set; }

        #endregion

        #endregion

        #region ---------- [TABPAGE: SMS NOTIFICATION] ----------

        #region Start Sms Notification Request

        /// <summary>
        /// Sent as the correlator of startSmsNotification and stopSmsNotification unless
        /// AutogenerateCorrelatorValue is set.
        /// </summary>
        [DataMember]
        [OzA_Form("tbCorrelator",
            TabPage = TABPAGE_SMS_NOTIFICATION, GroupBox = GROUPBOX_STARTSMSNOTIFICATION_REQUEST,
            Label = "Correlator",
            Description = "Please specify these default parameters used by the startSmsNotification request.")]
        public string Correlator { get; set; }

        /// <summary>
        /// When true, Correlator is ignored and every start or stop request gets a newly generated
        /// 8-digit value.
        /// </summary>
        [DataMember]
        [OzA_Form("cbAutoGenerateCorrelator",
            TabPage = TABPAGE_SMS_NOTIFICATION, GroupBox = GROUPBOX_STARTSMSNOTIFICATION_REQUEST,
            Label = "Autogenerate Correlator Value",
            Description = "Autogenerate Correlator value.")]
        public bool AutogenerateCorrelatorValue { get; set; }

        /// <summary>
        /// Copied into the startSmsNotification body together with Criteria.
        /// </summary>
        [DataMember]
        [OzA_Form("tbSmsServiceActivationNumber",
            TabPage = TABPAGE_SMS_NOTIFICATION, GroupBox = GROUPBOX_STARTSMSNOTIFICATION_REQUEST,
            Label = "Activation number",
            Description = "Provide the activation number of the SMS service.")]
        public string SmsServiceActivationNumber { get; set; }

        [DataMember]
        [OzA_Form("tbCriteria",
            TabPage = TABPAGE_SMS_NOTIFICATION, GroupBox = GROUPBOX_STARTSMSNOTIFICATION_REQUEST,
            Label = "Criteria")]
        public string Criteria { get; set; }

        #endregion

        #region Get Received SMS settings

        /// <summary>
        /// Sent in the body of every getReceivedSms poll.
        /// </summary>
        [DataMember]
        [OzA_Form("tbRegistrationIdentifier",
            TabPage = TABPAGE_SMS_NOTIFICATION, GroupBox = GROUPBOX_GET_RECEIVED_SMS_SETTINGS,
            Label = "Registration identifier")]
        public string RegistrationIdentifier { get; set; }

        /// <summary>
        /// Read as seconds, so 30 becomes TimeSpan(0,0,30), an interval of 30,000 ms. A value of 0
        /// stops the polling timer and leaves it off.
        /// </summary>
        [DataMember]
        [OzA_Form("tbGetReceivedSmsInterval",
            TabPage = TABPAGE_SMS_NOTIFICATION, GroupBox = GROUPBOX_GET_RECEIVED_SMS_SETTINGS,
            Label = "Check SMS messages every",
            After = "seconds",
            Below = "(0 means never).", BelowType = OzA.BelowType.Total,
            CSSStyle = "width: 50px;")]
        public int SMSMessagesCheckingTimeLimit { get; set; }

        #endregion

        #endregion

        #region ---------- [TABPAGE: SEND SMS] ----------

        #region Send SMS settings

        /// <summary>
        /// Only Get mode makes In queue each sent message under the operator's returned ID for the
        /// status timer. In Notify mode that queue stays empty, so the timer has nothing to query.
        /// </summary>
        [DataMember]
        [OzA_Form("RequestMethod",
            TabPage = TABPAGE_SEND_SMS, GroupBox = GROUPBOX_SEND_SMS_SETTINGS,
            Label = "Status report mode")]
        public OzStatusReportMode StatusReportMode { get; set; }

        /// <summary>
        /// Read as whole hours for the status timer, so 2 gives 7,200,000 ms and 0 leaves the timer
        /// off. The timer is set on connect in either mode.
        /// </summary>
        [DataMember]
        [OzA_Form("tbCheckSmsGet",
            TabPage = TABPAGE_SEND_SMS, GroupBox = GROUPBOX_SEND_SMS_SETTINGS,
            Label = "Download Status Report Hours Interval",
            After = "hours (0 means never).",
            CSSStyle = "width: 50px;",
            Description = "In Get mode download Status Report:")]
        public int DownloadStatusReportHoursInterval { get; set; }

        #endregion

        #region URL settings
        /// <summary>
        /// Goes into every sendSms receiptRequest as its endpoint, with the message's local 8-digit
        /// ID as the correlator and SmsNotification as the interface name.
        /// </summary>
        [DataMember]
        [OzA_Form("tbDeliveryStatusUrl",
            TabPage = TABPAGE_SEND_SMS, GroupBox = GROUPBOX_SEND_SMS_SETTINGS,
            Label = "Delivery Status URL",
            Type = typeof(OzGPC_TextArea_2Lines), LabelPosition = OzA.LabelPosition.Before)]
        public string DeliveryStatusURL { get; set; }
        #endregion

        #region Additional parameters

        /// <summary>
        /// Used as senderName only while UseSenderName is false.
        /// </summary>
        [DataMember]
        [OzA_Form("tbSenderName",
            TabPage = TABPAGE_SEND_SMS, GroupBox = GROUPBOX_ADDITIONAL_PARAMETERS,
            Label = "Sender name",
            Description = "Please specify these parameters used by the sendSMS request.")]
        public string SenderName { get; set; }

        /// <summary>
        /// When true, the message's own FromAddress is sent as the sender name in place of
        /// SenderName.
        /// </summary>
        [DataMember]
        [OzA_Form("cbUseUserSenderName",
            TabPage = TABPAGE_SEND_SMS, GroupBox = GROUPBOX_ADDITIONAL_PARAMETERS,
            Label = "Use",
            Below = "Use the sender name of the originator user.", BelowType = OzA.BelowType.UnderInput)]
        public bool UseSenderName { get; set; }

        /// <summary>
        /// This field and the five after it are added only to the sendSms header. A null or empty
        /// value is sent as null, which leaves the field unset.
        /// </summary>
        [DataMember]
        [OzA_Form("tbBundleId",
            TabPage = TABPAGE_SEND_SMS, GroupBox = GROUPBOX_ADDITIONAL_PARAMETERS,
            Label = "BundleID")]
        public string BundleID { get; set; }

        [DataMember]
        [OzA_Form("tbLinkId",
            TabPage = TABPAGE_SEND_SMS, GroupBox = GROUPBOX_ADDITIONAL_PARAMETERS,
            Label = "LinkID")]
        public string LinkID { get; set; }

        [DataMember]
        [OzA_Form("tbOa",
            TabPage = TABPAGE_SEND_SMS, GroupBox = GROUPBOX_ADDITIONAL_PARAMETERS,
            Label = "OA")]
        public string OA { get; set; }

        [DataMember]
        [OzA_Form("tbPresentId",
            TabPage = TABPAGE_SEND_SMS, GroupBox = GROUPBOX_ADDITIONAL_PARAMETERS,
            Label = "PresentID")]
        public string PresentID { get; set; }

        [DataMember]
        [OzA_Form("TbFa",
            TabPage = TABPAGE_SEND_SMS, GroupBox = GROUPBOX_ADDITIONAL_PARAMETERS,
            Label = "FA")]
        public string FA { get; set; }

        /// <summary>
        /// Fills the OAuthToken field of the sendSms header.
        /// </summary>
        [DataMember]
        [OzA_Form("tbOathToken",
            TabPage = TABPAGE_SEND_SMS, GroupBox = GROUPBOX_ADDITIONAL_PARAMETERS,
            Label = "Oath token")]
        public string OathToken { get; set; }

        #endregion

        #endregion

        #endregion

        #region ------------------------------ [CONSTRUCTOR] ------------------------------

        /// <summary>
        /// Runs the base constructor first and then Init, so a new configuration starts with the
        /// defaults below.
        /// </summary>
        public OzConf_DriverMtnCameroon() : base()
        {
            Init();
        }

        #endregion

        #region ------------------------------ [INIT] ------------------------------

        /// <summary>
        /// Fields not set here keep their language defaults: null strings, false flags, and 0 for
        /// DownloadStatusReportHoursInterval, which leaves the status timer off.
        /// </summary>
        private void Init()
        {
            //Sms notification Service url
            SMSNotificationServiceURL = "http://0.0.0.0:0000/SmsNotificationManagerService/services/SmsNotificationManager/";

            //get received sms service url
            GetReceivedSMSURL = "http://0.0.0.0:0000/ReceiveSmsService/services/ReceiveSms/";

            //send sms service url
            SendSMSURL = "http://0.0.0.0:0000/SendSmsService/services/SendSms/";

            // With 0, the received-SMS polling timer stays off until an interval is entered.
            SMSMessagesCheckingTimeLimit = 0;

            // In Notify mode, sent messages are not queued for status polling.
            StatusReportMode = OzStatusReportMode.Notify;

            // Same address as the default of SendSMSURL.
            DeliveryStatusURL = "http://0.0.0.0:0000/SendSmsService/services/SendSms/";
        }

        #endregion
    }
}
