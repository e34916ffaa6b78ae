/*
 * Holds the settings of a chat service with a service time window. These are a default reply for
 * incoming messages, the window's start and stop, and optional replies for messages that arrive
 * before the start or after the stop. OzA_Form attributes place these fields on a General tab and
 * a Service period tab, and DataMember marks the values that are persisted. The constructor fills
 * in a twenty-year window starting now, plus the two period reply texts.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_ServicePeriod", Namespace = "Ozeki")]
    public class OzConf_ServicePeriod : OzConf_C_Chat
    {
		private const string GROUPBOX_GENERAL = "General";
		private const string TABPAGE_GENERAL = "General";

		private const String TABPAGE_SERVICE_PERIOD = "Service period";
        private const String GROUPBOX_SERVICE_PERIOD_SETTINGS = "Service period settings";
        private const String USEDEFAULTRESPONSE = "USEDEFAULTRESPONSE";
        private const String DEFAULTRESPONSE = "DEFAULTRESPONSE";
        private const String SERVICE_START = "SERVICESTART";
        private const String SERVICE_STOP = "SERVICESTOP";
        private const String USE_NOT_STARTED_RESPONSE = "USENOTSTARTEDRESPONSE";
        private const String NOT_STARTED_RESPONSE = "NOTSTARTEDRESPONSE";
        private const String USE_EXPIRED_RESPONSE = "USEEXPIREDRESPONSE";
        private const String EXPIRED_RESPONSE = "EXPIREDRESPONSE";


        private const String ON = "on";
        
        /// <summary>
        /// Defaults to false, so no default reply is sent until the checkbox is enabled.
        /// </summary>
        [DataMember]
		[OzA_Form("UseDefaultResponse", Label = "Always send", TabPage = "General", GroupBox = GROUPBOX_GENERAL, Description = "When an SMS comes in you may send a reply message to the sender to let them know that the message has arrived. To send a response message, enable the following checkbox and specify the response message text.", Below = "Always send a response message when a message arrives.", BelowType = OzA.BelowType.UnderInput)]
        public Boolean UseDefaultResponse { get; set; }

		/// <summary>
		/// Init leaves this null; it gets text only through the form.
		/// </summary>
		[DataMember]
		[OzA_Form("Default response", GroupBox = GROUPBOX_GENERAL, TabPage = "General", Type = typeof(OzGPC_TextArea_2Lines), LabelPosition = OzA.LabelPosition.Above, CSSStyle = "width: 100%;")]
        public String DefaultResponse { get; set; }

        /// <summary>
        /// Start of the window, initialised to the construction time.
        /// </summary>
        [DataMember]
        [OzA_Form("ServiceStart", TabPage = TABPAGE_SERVICE_PERIOD, GroupBox = GROUPBOX_SERVICE_PERIOD_SETTINGS, Label="", Description="This service runs in the following period.")]
        public DateTime ServiceStart { get; set; }

        /// <summary>
        /// End of the window; Init derives it from ServiceStart.
        /// </summary>
        [DataMember]
        [OzA_Form("ServiceStop", TabPage = TABPAGE_SERVICE_PERIOD, GroupBox = GROUPBOX_SERVICE_PERIOD_SETTINGS, Label="")]
        public DateTime ServiceStop { get; set; }

        /// <summary>
        /// Defaults to false, so NotStartedResponse holds text but is not enabled.
        /// </summary>
        [DataMember]
        [OzA_Form("UseNotStartedResponse", Label = "", TabPage = TABPAGE_SERVICE_PERIOD, GroupBox = GROUPBOX_SERVICE_PERIOD_SETTINGS, Below="Send a response message if the service has not yet started.", BelowType=OzA.BelowType.UnderInput, After="<b>Send response message (not started)</b>", LabelPosition=OzA.LabelPosition.Above)]
        public Boolean UseNotStartedResponse { get; set; }

        [DataMember]
        [OzA_Form("Not started response message", TabPage = TABPAGE_SERVICE_PERIOD, GroupBox = GROUPBOX_SERVICE_PERIOD_SETTINGS, Type = typeof(OzGPC_TextArea_2Lines), LabelPosition = OzA.LabelPosition.Above, CSSStyle = "width: 100%;")]
        public String NotStartedResponse { get; set; }

        /// <summary>
        /// Defaults to false, as UseNotStartedResponse does.
        /// </summary>
        [DataMember]
        [OzA_Form("UseExpiredResponse", Label = "", TabPage = TABPAGE_SERVICE_PERIOD, GroupBox = GROUPBOX_SERVICE_PERIOD_SETTINGS, Below = "Send a response message if the service has expired.", BelowType = OzA.BelowType.UnderInput, After = "<b>Send response message (expired)</b>", LabelPosition = OzA.LabelPosition.Above)]
        public Boolean UseExpiredResponse { get; set; }

        [DataMember]
        [OzA_Form("ExpiredResponse", Label="Expired response message" , GroupBox = GROUPBOX_SERVICE_PERIOD_SETTINGS, TabPage = TABPAGE_SERVICE_PERIOD, Type = typeof(OzGPC_TextArea_2Lines), LabelPosition = OzA.LabelPosition.Above, CSSStyle = "width: 100%;")]
        public String ExpiredResponse { get; set; }

        //
        //  Ctor.
        //
        public OzConf_ServicePeriod()
        {
            // DataContractSerializer does not run constructors when it deserializes, so these
            // defaults apply only to newly created objects, not to loaded ones.
            Init();
        }

        private void Init()
        {
            // Both ends are taken from one reading of OzDateTime.Now, so the window is exactly
            // twenty calendar years long.
            ServiceStart = OzDateTime.Now;
            // AddYears keeps the month, day and time of day, so the window ends at the same clock
            // time twenty years later.
            ServiceStop = ServiceStart.AddYears(20);
            // Default texts for the two period replies; their Use flags stay false.
            NotStartedResponse = "The service has not yet started!";
            ExpiredResponse = "The service has expired!";
        }
    }
}
