/*
 * Defines an outgoing-only SMS client that hands messages to an external web server over HTTP GET
 * or POST. Connecting builds a protocol stack from the client's configuration, with an HTTP SMS
 * layer and an OzP_SAR layer, subscribes to its events and connects it. Disconnecting disconnects
 * the stack, unsubscribes, disposes it and clears the reference. The configuration is read through
 * a typed cast of Config, which CreateDefaultConfig fills with a placeholder telephone number. A
 * Help tab listing the request template keywords is appended to the inherited tabs.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// SMS client that communicates with an external webserver by using http GET or POST requests. 
    /// </summary>
    [OzA_NiceTypeName("HTTP SMS client", ShortName = "HTTP client")]
    [OzA_Icon("HttpClient_TypeIcon.svg", Mini16x16 = "SmartDevices_toolbar.svg")]
    [DataContract(Name = "OzC_SMSClient_Http", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Please configure an HTTP client for SMS messaging.", GroupBoxWidth = "500px")]
    [OzA_Description(DescriptionTitle = "Application interfaces", Order = 14,
     Description = "The HTTP client user passes incoming messages in HTTP 'GET' or 'POST' request to an external webserver. The HTML page returned by the external webserver can contain response SMS messages or any other outgoing SMS messages that will be delivered by Ozeki 10."
    )]
    public class OzC_SMSClient_Http : OzC_SMSClient
    {
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            // Base class tabs come first, and the Help tab is appended after them.
            List<OzProvidedTabPage> res = base.GetTabs(r);
            res.Add(new OzProvidedTabPage("Help" ,new OzGPC_SMSClient_Http_Help(),"OzQuestion_TypeIcon.svg"));
            return res;
        }

        /// <summary>
        /// Connects the client to the external web server with the settings configured in the associated Conf_C_SMSClient_Http object.
        /// </summary>
        protected override void PerformConnect2()
        {
            // The stack must exist before Connect is called, and the segmentation config receives
            // this client's ID before the stack connects, so the ID is in place by then.
            createProtocolStack();
            Conf_C_SMSClient_Http.SegmentationConfig.ID = ID;
            ProtocolStack.Connect();
        }
        private void createProtocolStack()
        {
            ProtocolStack = new OzProtocolStack();

            // The HTTP SMS layer is pushed first and the OzP_SAR layer after it, each with its own
            // section of the client's configuration.
            ProtocolStack.Push(typeof(OzP_HttpSMS), Conf_C_SMSClient_Http.HttpSMSConfig);
            ProtocolStack.Push(typeof(OzP_SAR), Conf_C_SMSClient_Http.SegmentationConfig);

            // ID and log source are copied onto the stack before events are subscribed.
            ProtocolStack.ID = ID;
            ProtocolStack.LogSource = LogSource;

            subscribeEvents();
        }
        protected override void PerformDisconnect()
        {
            // Returns early if the client never connected or the stack is already gone, because
            // disposeProtocolStack sets the field to null.
            if (ProtocolStack == null)
                return;

            ProtocolStack.Disconnect();
            disposeProtocolStack();
        }
        private void disposeProtocolStack()
        {
            if (ProtocolStack == null)
                return;

            // Handlers are removed before Dispose, then the field is cleared so a later disconnect
            // stops at the null check.
            unsubscribeEvents();

            ProtocolStack.Disconnect();
            ProtocolStack.Dispose();
            ProtocolStack = null;
        }

        [OzA_Details_ControlTable("Host", Label = "Connect to",Section="Connection")]
        public string Host
        {
            get
            {
                // Display value built from the GSM7 text forwarding URL through GetFrontWithDots
                // with a limit of 20.
                return CyneTraStrings.GetFrontWithDots(Conf_C_SMSClient_Http.HttpSMSConfig.URL_Forward_Text_Gsm7,20);
            }
        }

        /// <summary>
        /// Returns the configuration object of this client.
        /// </summary>
        public OzConf_C_SMSClient_Http Conf_C_SMSClient_Http
        {
            get
            {
                // A direct cast throws InvalidCastException if Config holds a different
                // configuration type; CreateDefaultConfig sets the matching type.
                return (OzConf_C_SMSClient_Http)Config;
            }
        }
        protected override void CreateDefaultConfig()
        {
            var c = new OzConf_C_SMSClient_Http();
            c.TelephoneNumber = "+0000000";
            Config = c;
        }

        /// <summary>
        /// Returns that this component can operate only in outgoing connection mode.
        /// </summary>
        public override OzConnectionMode ConnectionMode { get { return OzConnectionMode.Out; } }

        public override string ConfigDescription
        {
            get
            {
                // Returns the GSM7 forwarding URL as is, without passing it through
                // GetFrontWithDots as Host does.
                return Conf_C_SMSClient_Http.HttpSMSConfig.URL_Forward_Text_Gsm7;
            }
        }

        /// <summary>
        /// Returns <see cref="OzDeliveryReportMethod.ReportOnly"/> since this client supports delivery reception via 'http' messages.
        /// </summary>
        public override OzDeliveryReportMethod IsDeliveryReportRequested()
        {
            return OzDeliveryReportMethod.ReportOnly;
        }
    }
}
