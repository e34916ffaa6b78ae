/*
 * Sends SMS through an HTTP REST service by building a one-layer protocol stack of
 * OzP_HttpRestSMS, configured with the HttpRestSMSConfig held in this client's configuration.
 * PerformConnect2 builds a new stack on each connect, copies the client's ID and log source into
 * it, subscribes to its events and then connects it. PerformDisconnect disconnects the stack and
 * tears it down, leaving ProtocolStack null until the next connect. The service URL from the same
 * configuration feeds both the shortened "Connect to" details column and the full config
 * description. The Help tab is appended to the inherited tab list.
 */
using Qio;
using QWeb;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_Icon("HttpClient_TypeIcon.svg", Mini16x16 = "SmartDevices_toolbar.svg")]
    [OzA_NiceTypeName("HTTP REST SMS client", ShortName = "HTTP REST client")]
	[OzA_Description(Description = "The HTTP REST client protocol can be used to send SMS messages over the Internet using a Short Message Service Center (SMSC) API. For each outgoing message an HTTP POST request is used with configurable content type. The JSON response returned by the HTTP server can be used to check if the SMS sending was successful. Text and binary SMS message types are supported.",
        DescriptionTitle = "IP SMS connections (SMS)", Order = 15)]
	[OzA_FormHeader(DescriptionLabel = "Please configure an HTTP REST client user for SMS messaging.")]

    [DataContract(Namespace = "Ozeki", Name = @"OzC_SMSClient_HttpRest")]
    public class OzC_SMSClient_HttpRest : OzC_SMSClient
    {
        #region Details

        [OzA_Details_ControlTable("Host", Label = "Connect to", Section = "Connection")]
        public string Host
        {
            get
            {
                // Passes the service URL and a limit of 20 to CyneTraStrings.GetFrontWithDots so
                // the details table shows a shortened form; ConfigDescription returns the URL in
                // full.
                return CyneTraStrings.GetFrontWithDots(Conf_C_SMSClient_HttpRest.HttpRestSMSConfig.SmsServiceUrl, 20);
            }
        }
        #endregion


        #region Properties

        public OzConf_C_SMSClient_HttpRest Conf_C_SMSClient_HttpRest
        {
            // A direct cast, so it throws if Config holds another type; CreateDefaultConfig
            // assigns an OzConf_C_SMSClient_HttpRest so the default case fits.
            get { return (OzConf_C_SMSClient_HttpRest)this.Config; }
        }
        #endregion


        #region Connecting, disconnecting


        protected override void CreateDefaultConfig()
        {
            OzConf_C_SMSClient_HttpRest config = new OzConf_C_SMSClient_HttpRest();
            config.TelephoneNumber = "+0000000";

            this.Config = config;
        }

        public override OzConnectionMode ConnectionMode
        {
            get { return OzConnectionMode.Active; }
        }
        public override string ConfigDescription
        {
            get { return Conf_C_SMSClient_HttpRest.HttpRestSMSConfig.SmsServiceUrl; }
        }


        public override OzDeliveryReportMethod IsDeliveryReportRequested()
        {
            return OzDeliveryReportMethod.ReportOnly;
        }

        protected override void PerformConnect2()
        {
            // The stack must exist before Connect, and it is rebuilt here so each connect starts
            // from the current configuration.
            createProtocolStack();
            ProtocolStack.Connect();
        }

        private void createProtocolStack()
        {
            ProtocolStack = new OzProtocolStack();
            // The protocol layer gets the HTTP REST settings object taken from this client's
            // configuration.
            ProtocolStack.Push(typeof(OzP_HttpRestSMS), Conf_C_SMSClient_HttpRest.HttpRestSMSConfig);
            ProtocolStack.ID = this.ID;
            ProtocolStack.LogSource = this.LogSource;

            // Events are subscribed only after ID and LogSource are set on the stack.
            subscribeEvents();
        }

        protected override void PerformDisconnect()
        {
            // Nothing to do when no stack was created or it was already torn down.
            if (this.ProtocolStack == null)
                return;

            ProtocolStack.Disconnect();
            // disposeProtocolStack also unsubscribes events and nulls ProtocolStack, so a second
            // PerformDisconnect returns at the null check above.
            disposeProtocolStack();
        }

        private void disposeProtocolStack()
        {
            if (ProtocolStack == null)
                return;

            // Events are detached first so the stack's own disconnect and dispose no longer reach
            // this client's handlers.
            unsubscribeEvents();

            ProtocolStack.Disconnect();
            ProtocolStack.Dispose();
            ProtocolStack = null;
        }
        #endregion

        #region Overrides

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            // The inherited tabs come first; the Help tab is added after them.
            List<OzProvidedTabPage> providedTabs = base.GetTabs(r);

            providedTabs.Add(new OzProvidedTabPage
                ("Help", new OzGPC_SMSClient_Http_Help(),
                "OzQuestion_TypeIcon.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false));

            return providedTabs;
        }

        #endregion

    }
}
