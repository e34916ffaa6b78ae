/*
 * Holds the settings of an HTTP server connection. These are the listening base URL, the
 * connection's telephone number, and an optional certificate for HTTPS. They also cover the names
 * of the HTTP request parameters for sender, recipient, message type, sent time and message data,
 * a default recipient, the response text, and a flag for saving outgoing messages to a file. The
 * certificate is persisted only as its ID, and setting that ID resolves the object through
 * OzCertificateManager. The constructor fills in defaults, including a port drawn at random.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_Icon("OzServiceConfig_icon.svg")]
    [OzA_NiceTypeName("HTTP Server")]
    [DataContract(Name = "OzConfigOfC_HTTPServer", Namespace = "Ozeki")]
    public class OzConfigOfC_HTTPServer : OzConf_C
    {
        const String TABPAGE_HTTP_SETTINGS = "HTTP settings";

        const String GROUPBOX_IDENTIFICATION = "Identification";
        const string TABPAGE_ADVANCED = "Advanced";
        const string GROUPBOX_HTTP_REQUEST_PARAMETER_NAMES = "HTTP request parameter names";
        const string GROUPBOX_DEFAULT_PARAMETER = "HTTP request parameter values";
        const string GROUPBOX_HTTP_RESPONSE = "HTTP response";
        const string GROUPBOX_OUTBOX_FILE = "Outbox file";

        [DataMember]
        [OzA_Form("BaseURL", Label="Base URL", TabPage = "General", GroupBox = "Connection", Type = typeof(OzGPC_TextBox), Description = "Please specify the base URL this HTTP Server should listen on:", LabelPosition = OzA.LabelPosition.Above, CSSStyle = "width: 100%;")]
        public String BaseURL { get; set; }

        [DataMember]
        [OzA_Form("Telephone number", TabPage = "General", GroupBox = GROUPBOX_IDENTIFICATION, Description="Please specify the telephone number assigned to this connection.")]
        public String TelephoneNumber { get; set; }

        [DataMember]
        [OzA_Form("Overridable", TabPage = "General", GroupBox = GROUPBOX_IDENTIFICATION)]
        public Boolean Overridable { get; set; }

        /// <summary>
        /// This property has no DataMember, so it is not serialized directly; CertificateConfigID
        /// carries it.
        /// </summary>
        [OzA_Form("Certificate", Type = typeof(OzGPC_ComboBoxCertificates), InitParameters=new Object[] {true, true, "- Please select -" }, TabPage = "Advanced", GroupBox="Certificate", CSSStyle="width: 194px;", Description="The selected certificate will be bound to https server for secure connection.")]
        public OzCertificate Certificate { get; set; }

        [DataMember]
        public String CertificateConfigID
        {
            // With no certificate selected, an empty string is stored instead of null.
            get
            {
                if (Certificate == null)
                {
                    return String.Empty;
                }
                else
                {
                    return Certificate.ID;
                }
            }
            set
            {
                // On deserialization or assignment, the ID is resolved through the certificate
                // manager's indexer, so the property holds whatever that manager returns for the
                // ID.
                Certificate = OzCertificateManager.Instance[value];
            }
        }

        /// <summary>
        /// This and the next four properties hold the names of HTTP request parameters, not their
        /// values; the constructor sets them to "originator", "msgtype", "recipient", "senttime"
        /// and "msg".
        /// </summary>
        [DataMember]
        [OzA_Form("ParamNameSender", Label = "Sender name", Description="This is the name of the sender address field in the HTTP request", TabPage = "Advanced", GroupBox = GROUPBOX_HTTP_REQUEST_PARAMETER_NAMES, GroupBoxHidden=true)]
        public String SenderName { get; set; }

        [DataMember]
        [OzA_Form("ParamNameMessageType", Label = "Message type name", Description = "This is the name of the message type field in the HTTP request", TabPage = "Advanced", GroupBox = GROUPBOX_HTTP_REQUEST_PARAMETER_NAMES)]
        public String MessageTypeName { get; set; }

        [DataMember]
        [OzA_Form("ParamNameRecipient", Label="Recipient name", Description="This is the name of the recipient field in the HTTP request", TabPage = "Advanced", GroupBox = GROUPBOX_HTTP_REQUEST_PARAMETER_NAMES)]
        public String RecipientName { get; set; }

        [DataMember]
        [OzA_Form("ParamNameSentTime", Label = "Sent time", Description="This is the name of the sent time field in the HTTP request", TabPage = "Advanced", GroupBox = GROUPBOX_HTTP_REQUEST_PARAMETER_NAMES)]
        public String SentTime { get; set; }

        [DataMember]
        [OzA_Form("ParamNameMessageData", Label = "MessageData", Description="This is the name of the message data field in the HTTP request", TabPage = "Advanced", GroupBox = GROUPBOX_HTTP_REQUEST_PARAMETER_NAMES)]
        public String MessageDataName { get; set; }

        /// <summary>
        /// Has no default in the constructor, so it starts null.
        /// </summary>
        [DataMember]
        [OzA_Form("ParamRecipient", Label = "Recipient", TabPage = "Advanced", GroupBox = GROUPBOX_DEFAULT_PARAMETER, Description = "Please provide a default recipient address. This value will be used if the original request does not contain a valid recipient address.", GroupBoxHidden = true)]
        public String Recipient { get; set; }

        /// <summary>
        /// Defaults to false, so the request is answered without waiting for the backend.
        /// </summary>
        [DataMember]
        [OzA_Form("useBackEndResponse", Label = "", LabelPosition = OzA.LabelPosition.Above, After = "Wait for response", TabPage = "Advanced", GroupBox = GROUPBOX_HTTP_RESPONSE, Below = "Wait for a response from the backend application before returning the HTTP request.", GroupBoxHidden = true)]
        public Boolean WaitForResponseFromBackendApplication { get; set; }

        /// <summary>
        /// The default text contains the token "$msgid".
        /// </summary>
        [DataMember]
        [OzA_Form("ResponseTemplate", Label = "Response text", TabPage = "Advanced", GroupBox = GROUPBOX_HTTP_RESPONSE, Type = typeof(OzGPC_TextArea), LabelPosition = OzA.LabelPosition.Above)]
        public String ResponseText { get; set; }

        [DataMember]
        [OzA_Form("useOutboxFile", Label = "", LabelPosition = OzA.LabelPosition.Above, After = "Save outgoing messages", TabPage = "Advanced", GroupBox = GROUPBOX_OUTBOX_FILE, GroupBoxHidden = true, Description = "Save outgoing messages into a text file for persistency.", BelowType = OzA.BelowType.UnderInput)]
        public Boolean SaveOutgoingMessagesToTextFileForPersistency { get; set; }

        /// <summary>
        /// Because DataContractSerializer skips constructors, these defaults, including the random
        /// port, apply only to new objects. Overridable starts false.
        /// </summary>
        public OzConfigOfC_HTTPServer()
        {
            //
            //  Create a randown port number...
            //
            int port = OzRandomProvider.Instance.GetNext(9400, 9500);
            BaseURL = "http://+:" + port;
            TelephoneNumber = "+447700900123";
            SenderName = "originator";
            RecipientName = "recipient";
            MessageDataName = "msg";
            MessageTypeName = "msgtype";
            SentTime = "senttime";
            ResponseText = "Message was accepted id: $msgid";
            // Only this flag is turned on by default; WaitForResponseFromBackendApplication stays
            // false.
            SaveOutgoingMessagesToTextFileForPersistency = true;
        }

    }
}
