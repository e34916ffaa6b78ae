/*
 * Connects an SMS client to Nexmo over HTTP. On connect it may first register with the Nexmo HTTP
 * request filter, so callbacks can reach it. It then builds a protocol stack from this client's
 * config: a Nexmo layer, with a segmentation (SAR) layer pushed after it. Then it connects the
 * stack. Incoming callback data enters through ProcessRequest and goes to the Nexmo layer held in
 * Protocol. Protocol is only set between createProtocolStack and disposeProtocolStack, so requests
 * outside that window are logged and dropped. Disconnect unregisters from the filter, then
 * disconnects and disposes the stack.
 */
using Ozeki.Base;
using Ozeki.Common;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Nexmo client", ShortName = "Nexmo")]
    [OzA_Icon("OzNexmo_TypeIcon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please enter your API credentials of your Nexmo account to start sending messages.")]
    [OzA_Description(DescriptionTitle = "IP SMS connections, service provider specific (SMS)",
        Description = "Nexmo client allows you to send and receive SMS messages in practically every country using the Nexmo SMS API.",
        Order = 110000)]

    [DataContract(Name = "OzC_NexmoClient", Namespace = "Ozeki")]
    public class OzC_NexmoClient : OzC_SMSClientProvider
    {
        /// <summary>
        /// Set from the Nexmo layer pushed in createProtocolStack and cleared in
        /// disposeProtocolStack; ProcessRequest checks it for null before forwarding.
        /// </summary>
        public OzP_Nexmo Protocol;

        #region Client settings
        public override OzConnectionMode ConnectionMode
        {
            get { return OzConnectionMode.Http; }
        }

        public override bool IsToAddressRequired()
        {
            return true;
        }

        public override OzDeliveryReportMethod IsDeliveryReportRequested()
        {
            return OzDeliveryReportMethod.ReportOnly;
        }

        /// <summary>
        /// Uses an 'as' cast, so it yields null when Config is of another type; PublishedURL and
        /// PerformConnect2 dereference it without a check.
        /// </summary>
        public OzConf_C_Nexmo ClientConfig
        {
            get { return Config as OzConf_C_Nexmo; }
        }

        [OzA_Details_ControlTable(Name = "Callback URL", Section = "Callback URL", LabelVisibility = OzVisibility.Hidden)]
        public string PublishedURL
        {
            get { return ClientConfig.PublishedURL; }
        }
        #endregion Client settings

        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_C_Nexmo();
        }

        protected override void PerformConnect2()
        {
            // Registration comes before the stack is built, so a callback that arrives in between
            // finds Protocol null and is only logged.
            if (ClientConfig.CreateListener)
            {
                RegisterClientInRequestFilter();
            }

            createProtocolStack();
            // The client ID and the log permission are written into the layer configs after the
            // push but before Connect.
            ClientConfig.SegmentationConfig.ID = this.ID;
            ClientConfig.CredentialsConfig.CanLogCommunication = CanLogCommunication;
            ProtocolStack.Connect();
        }

        private void createProtocolStack()
        {
            ProtocolStack = new OzProtocolStack();
            // The 'as' cast leaves Protocol null if Push returns something other than an
            // OzP_Nexmo.
            Protocol = ProtocolStack.Push(typeof(OzP_Nexmo), ClientConfig.CredentialsConfig) as OzP_Nexmo;
            ProtocolStack.Push(typeof(OzP_SAR), ClientConfig.SegmentationConfig);
            ProtocolStack.LogSource = LogSource;
            ProtocolStack.ID = this.ID;
            subscribeEvents();
        }

        protected override void PerformDisconnect()
        {
            // Runs even when no stack exists, so the filter never keeps a reference to a
            // disconnected client.
            UnregisterClientInRequestFilter();

            if (ProtocolStack == null)
            {
                return;
            }

            // disposeProtocolStack also calls Disconnect, so the stack is disconnected twice on
            // this path.
            ProtocolStack.Disconnect();            
            disposeProtocolStack();
        }

        protected virtual void RegisterClientInRequestFilter()
        {
            string localURL = ClientConfig.LocalURL;
            OzHttpRequestFilter_Nexmo.Instance.RegisterClient(localURL, this);
        }

        protected virtual void UnregisterClientInRequestFilter()
        {
            OzHttpRequestFilter_Nexmo.Instance.UnregisterClient(this);            
        }

        private void disposeProtocolStack()
        {
            if (ProtocolStack == null)
            {
                return;
            }

            // Protocol is cleared before the stack is torn down, so ProcessRequest stops
            // forwarding from this point on.
            unsubscribeEvents();
            Protocol = null;
            ProtocolStack.Disconnect();
            ProtocolStack.Dispose();
            ProtocolStack = null;
        }

        protected override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            
        }

        /// <summary>
        /// Entry point for callback data passed in by the Nexmo request filter; without a live
        /// protocol layer the data is lost, with no retry.
        /// </summary>
        public void ProcessRequest(string data)
        {
            if (Protocol == null)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot process Nexmo request, protocol is not initialized.");
                return;
            }

            Protocol.ProcessRequest(data);
        }
    }

}
