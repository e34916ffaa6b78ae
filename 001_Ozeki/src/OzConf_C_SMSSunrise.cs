/*
 * Describes the settings of one SMS Sunrise connection as a plain data object with no behaviour of
 * its own. Every property is serialized through its DataMember attribute. Its OzA_Form attribute
 * places it on the named tab page and group box of the settings form, with the label, help text
 * and control type given there. Defaults come only from the constructor, so settings it leaves
 * unset start out null, false or 0.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Settings of the SMS Sunrise connection (<see cref="OzC_SMSSunrise"/>): the account, the
    /// service URLs, the sender, the charging information and the SMPP parameters of its sendSms
    /// requests.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzConf_C_SMSSunrise")]
    [OzA_NiceTypeName("SMS Sunrise")]
    [OzA_Icon("OzServiceConfig_icon.svg")]
    public class OzConf_C_SMSSunrise : OzConf_C
    {
        /// <summary>
        /// Serialized under the property name, because DataMember sets no Name here, so renaming a
        /// property changes its stored element name. The DataContract Name above keeps the type
        /// name fixed even if the class is renamed.
        /// </summary>
        [DataMember]
        [OzA_Form("username", TabPage = "General", GroupBox = "Account", Label = "Username", Description = "Please enter the account details provided by Sunrise.")]
        public string username { get; set; }

        /// <summary>
        /// The Type argument only picks a masked password box for the form; the value itself is an
        /// ordinary string, serialized like the others.
        /// </summary>
        [DataMember]
        [OzA_Form("password", TabPage = "General", GroupBox = "Account", Label = "Password", Type = typeof(OzGPC_PasswordBoxSimple))]
        public string password { get; set; }

        /// <summary>
        /// The three URL settings share a two-line text area with the label placed before it. They
        /// start as empty strings, and no format check is made on them here.
        /// </summary>
        [DataMember]
        [OzA_Form("submitURL", TabPage = "General", GroupBox = "URL settings", Label = "Send SMS URL", Type = typeof(OzGPC_TextArea_2Lines), LabelPosition = OzA.LabelPosition.Before)]
        public string submitURL { get; set; }

        [DataMember]
        [OzA_Form("ReceiveMessageUrl", TabPage = "General", GroupBox = "URL settings", Label = "Notify SMS Reception URL", Type = typeof(OzGPC_TextArea_2Lines), LabelPosition = OzA.LabelPosition.Before)]
        public string ReceiveMessageUrl { get; set; }

        [DataMember]
        [OzA_Form("ReceiveNotificationUrl", TabPage = "General", GroupBox = "URL settings", Label = "Notify SMS Delivery Receipt URL", Type = typeof(OzGPC_TextArea_2Lines), LabelPosition = OzA.LabelPosition.Before)]
        public string ReceiveNotificationUrl { get; set; }

        [DataMember]
        [OzA_Form("TelephoneNumber", TabPage = "General", GroupBox = "Sender", Label = "Telephone number", Description = "The number of the connection: the sender of its messages when overridable, the recipient of incoming messages without one.")]
        public string TelephoneNumber { get; set; }

        /// <summary>
        /// Not set by the constructor, so a new connection starts with this option off.
        /// </summary>
        [DataMember]
        [OzA_Form("Overridable", TabPage = "General", GroupBox = "Sender", Label = "Override", Below = "Always send with the telephone number above as the sender.", BelowType = OzA.BelowType.UnderInput)]
        public bool Overridable { get; set; }

        [DataMember]
        [OzA_Form("correlator", TabPage = "Send SMS", GroupBox = "Send SMS settings", Label = "Correlator")]
        public string correlator { get; set; }

        /// <summary>
        /// The only option the constructor turns on, so a new connection asks for delivery reports
        /// unless the box is cleared.
        /// </summary>
        [DataMember]
        [OzA_Form("requestDeliveryReport", TabPage = "Send SMS", GroupBox = "Send SMS settings", Label = "Delivery reports", Below = "Request delivery reports.", BelowType = OzA.BelowType.UnderInput)]
        public bool requestDeliveryReport { get; set; }

        [DataMember]
        [OzA_Form("forceWait", TabPage = "Send SMS", GroupBox = "Send SMS settings", Label = "Wait between messages", Below = "Wait between two submits.", BelowType = OzA.BelowType.UnderInput)]
        public bool forceWait { get; set; }

        /// <summary>
        /// Holds 0 until a value is entered, because the constructor leaves it alone; the form
        /// gives it a narrow 50 px box.
        /// </summary>
        [DataMember]
        [OzA_Form("forceWaitMilliSeconds", TabPage = "Send SMS", GroupBox = "Send SMS settings", Label = "Wait interval", CSSStyle = "width: 50px;")]
        public int forceWaitMilliSeconds { get; set; }

        /// <summary>
        /// Kept as text, so it can be empty or null, whereas ChargingInformation in the SendSms
        /// client carries the amount as a decimal. The constructor leaves this and the other two
        /// charging fields null, not empty.
        /// </summary>
        [DataMember]
        [OzA_Form("chAmount", TabPage = "Charging", GroupBox = "Charging information", Label = "Amount (CHF)", Description = "Leave the amount empty to send the messages without charging information.")]
        public string chAmount { get; set; }

        [DataMember]
        [OzA_Form("chCode", TabPage = "Charging", GroupBox = "Charging information", Label = "Code")]
        public string chCode { get; set; }

        [DataMember]
        [OzA_Form("chDescription", TabPage = "Charging", GroupBox = "Charging information", Label = "Description")]
        public string chDescription { get; set; }

        /// <summary>
        /// All SMPP values are strings, numeric ones included. The constructor sets none of them,
        /// so each starts as null rather than as an empty string.
        /// </summary>
        [DataMember]
        [OzA_Form("smServiceType", TabPage = "SMPP parameters", GroupBox = "SMPP parameters", Label = "SERVICE_TYPE", Description = "SMPP parameters passed with each message; empty ones are left out unless included below.")]
        public string smServiceType { get; set; }

        [DataMember]
        [OzA_Form("smSourceAddrTon", TabPage = "SMPP parameters", GroupBox = "SMPP parameters", Label = "SOURCE_ADDR_TON")]
        public string smSourceAddrTon { get; set; }

        [DataMember]
        [OzA_Form("smSourceAddrNpi", TabPage = "SMPP parameters", GroupBox = "SMPP parameters", Label = "SOURCE_ADDR_NPI")]
        public string smSourceAddrNpi { get; set; }

        [DataMember]
        [OzA_Form("smDestAddrTon", TabPage = "SMPP parameters", GroupBox = "SMPP parameters", Label = "DEST_ADDR_TON")]
        public string smDestAddrTon { get; set; }

        [DataMember]
        [OzA_Form("smDestAddrNpi", TabPage = "SMPP parameters", GroupBox = "SMPP parameters", Label = "DEST_ADDR_NPI")]
        public string smDestAddrNpi { get; set; }

        [DataMember]
        [OzA_Form("smEsmClass", TabPage = "SMPP parameters", GroupBox = "SMPP parameters", Label = "ESM_CLASS")]
        public string smEsmClass { get; set; }

        [DataMember]
        [OzA_Form("smProtocolId", TabPage = "SMPP parameters", GroupBox = "SMPP parameters", Label = "PROTOCOL_ID")]
        public string smProtocolId { get; set; }

        [DataMember]
        [OzA_Form("smPriorityFlag", TabPage = "SMPP parameters", GroupBox = "SMPP parameters", Label = "PRIORITY_FLAG")]
        public string smPriorityFlag { get; set; }

        [DataMember]
        [OzA_Form("smScheduleDeliveryTime", TabPage = "SMPP parameters", GroupBox = "SMPP parameters", Label = "SCHEDULE_DELIVERY_TIME")]
        public string smScheduleDeliveryTime { get; set; }

        [DataMember]
        [OzA_Form("smValidityPeriod", TabPage = "SMPP parameters", GroupBox = "SMPP parameters", Label = "VALIDITY_PERIOD")]
        public string smValidityPeriod { get; set; }

        [DataMember]
        [OzA_Form("smDataCoding", TabPage = "SMPP parameters", GroupBox = "SMPP parameters", Label = "DATA_CODING")]
        public string smDataCoding { get; set; }

        [DataMember]
        [OzA_Form("smSmDefaultMsgId", TabPage = "SMPP parameters", GroupBox = "SMPP parameters", Label = "SM_DEFAULT_MSG_ID")]
        public string smSmDefaultMsgId { get; set; }

        [DataMember]
        [OzA_Form("smReceiptedMessageId", TabPage = "SMPP parameters", GroupBox = "SMPP parameters", Label = "RECEIPTED_MESSAGE_ID", Below = "Send the message ID as RECEIPTED_MESSAGE_ID.", BelowType = OzA.BelowType.UnderInput)]
        public bool smReceiptedMessageId { get; set; }

        [DataMember]
        [OzA_Form("smAdditionalParameters", TabPage = "SMPP parameters", GroupBox = "SMPP parameters", Label = "Additional parameters", Description = "param:value pairs separated by semicolons.")]
        public string smAdditionalParameters { get; set; }

        [DataMember]
        [OzA_Form("includeSmppParameters", TabPage = "SMPP parameters", GroupBox = "SMPP parameters", Label = "Empty parameters", Below = "Send the empty SMPP parameters too.", BelowType = OzA.BelowType.UnderInput)]
        public bool includeSmppParameters { get; set; }

        /// <summary>
        /// DataContractSerializer builds objects without calling any constructor, so these defaults
        /// reach only instances created in code. A stored configuration that lacks a member keeps
        /// null, false or 0 for it after loading, not the value set here.
        /// </summary>
        public OzConf_C_SMSSunrise()
        {
            // The strings the form shows first are set to empty rather than null, so code reading
            // a fresh configuration can call string methods on them. The charging and SMPP strings
            // are not set here and stay null.
            username = "";
            password = "";
            submitURL = "";
            ReceiveMessageUrl = "";
            ReceiveNotificationUrl = "";
            TelephoneNumber = "";
            correlator = "";
            requestDeliveryReport = true;
        }
    }
}
