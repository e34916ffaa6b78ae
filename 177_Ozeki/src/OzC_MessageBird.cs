/*
 * Connects the gateway to the MessageBird REST SMS service. On connect it can register itself with
 * the shared MessageBird HTTP request filter under a path built from the connection name. It then
 * builds a protocol stack by pushing the MessageBird protocol layer and then the segmentation
 * layer, each with its part of the client config. Received callback data goes through
 * ProcessRequest to the protocol layer held in Protocol. The connection name is copied into the
 * protocol config on load, on config update and on connect. Disconnect unregisters from the filter
 * and tears the stack down, which clears Protocol.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("MessageBird", ShortName = "MessageBird")]
    [OzA_Icon("MessageBird.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please enter your API credentials of your MessageBird account to start sending messages.")]
    [OzA_Description("The MessageBird client allows you to send and receive SMS messages using the MessageBird REST SMS API.",
        DescriptionTitle = "IP SMS connections, service provider specific (SMS)", Order = 110000)]
    [DataContract(Name = "OzC_MessageBird", Namespace = "Ozeki")]
    public class OzC_MessageBird : OzC_SMSClientProvider
    {
        /// <summary>
        /// Set by createProtocolStack and cleared by disposeProtocolStack. ProcessRequest relies on
        /// it being null whenever no stack exists.
        /// </summary>
        public OzP_MessageBird Protocol;

        public override OzConnectionMode ConnectionMode
        {
            get
            {
                return OzConnectionMode.Push; // Provider should be able to send us the delivery report automatically.
            }
        }

        public override bool IsToAddressRequired()
        {
            return true;
        }

        public override OzDeliveryReportMethod IsDeliveryReportRequested()
        {
            return OzDeliveryReportMethod.ReportOnly;
        }

        #region Config / Details

        /// <summary>
        /// Get the config in MessageBird scope.
        /// </summary>
        public OzConf_C_MessageBird ClientConfig => Config as OzConf_C_MessageBird;

        /// <summary>
        /// Read through ClientConfig, which relies on Config being an OzConf_C_MessageBird, since
        /// the as-cast gives null otherwise.
        /// </summary>
        [OzA_Details_ControlTable(Name = "Callback URL", Section = "Callback URL", LabelVisibility = OzVisibility.Hidden)]
        public string PublishedURL => ClientConfig.ProtocolConfig.PublishedURL;

        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_C_MessageBird();
        }
        #endregion

        #region Configuration

        /// <summary>
        /// Builds the callback address from the web GUI's remote URL, then "/messagebird/", then
        /// the connection name. For example, a connection named mb1 gives &lt;remote
        /// URL&gt;/messagebird/mb1. The middle segment matches OzFeatureMessageBird.ListenerPrefix.
        /// </summary>
        public string CreatePrivateURL()
        {
            return OzWebserverGui.Instance.GetBrowserRemoteURL() + "/messagebird/" + Name;
        }

        #endregion

        #region Connect/Disconnect

        protected override void ConfigUpdated(OzConf_C conf)
        {
            // Copies the connection name into the protocol config before the base class applies
            // the update, and raises a ReceiveURL property-changed notification.
            ClientConfig.ProtocolConfig.Name = Name;
            ClientConfig.ProtocolConfig.CallOnPropertyChanged("ReceiveURL");
            base.ConfigUpdated(conf);
        }
        protected override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            // Runs only for loaded connections. For other create actions, the name is copied later
            // in ConfigUpdated or PerformConnect2.
            if (createAction == OzCreateAction.Loaded)
            {
                ClientConfig.ProtocolConfig.Name = Name;
                ClientConfig.ProtocolConfig.CallOnPropertyChanged("ReceiveURL");
            }
        }

        protected override void PerformConnect2()
        {
            // The filter key is ListenerPrefix plus the connection name, the same path that
            // CreatePrivateURL builds, so the filter can map that path back to this client.
            if (ClientConfig.ProtocolConfig.CreateListener)
            {
                ClientConfig.ProtocolConfig.Name                       = Name;
                string prefix                                          = OzFeatureMessageBird.ListenerPrefix + Name;
                OzHttpRequestFilter_MessageBird.Instance.RegisterClient(prefix, this);
            }
            createProtocolStack();
            // The segmentation ID and the logging flag are set on the config objects before
            // ProtocolStack.Connect is called.
            ClientConfig.SegmentationConfig.ID = ID;
            ClientConfig.ProtocolConfig.CanLogCommunication = CanLogCommunication;
            ProtocolStack.Connect();
        }

        private void createProtocolStack()
        {
            ProtocolStack = new OzProtocolStack();
            // Keeps the typed MessageBird layer so ProcessRequest can call it directly. The
            // as-cast leaves Protocol null if Push returns some other object.
            Protocol = ProtocolStack.Push(typeof(OzP_MessageBird), ClientConfig.ProtocolConfig) as OzP_MessageBird;
            ProtocolStack.Push(typeof(OzP_SAR), ClientConfig.SegmentationConfig);

            // setup initial protocol stack info
            ProtocolStack.LogSource = LogSource;
            ProtocolStack.ID = ID;

            // disposeProtocolStack undoes this subscription before the stack is dropped.
            subscribeEvents();
        }

        protected override void PerformDisconnect()
        {
            // Runs before the null check, so the client is unregistered on every disconnect, with
            // or without a stack.
            OzHttpRequestFilter_MessageBird.Instance.UnregisterClient(this);
            if (ProtocolStack == null) return;
            ProtocolStack.Disconnect();
            disposeProtocolStack();
        }

        private void disposeProtocolStack()
        {
            if (ProtocolStack == null) 
                return;

            // unsubscribe from all events
            unsubscribeEvents();
            // Clearing Protocol first makes later ProcessRequest calls log an error instead of
            // reaching a disposed layer.
            Protocol = null;
            ProtocolStack.Disconnect();
            ProtocolStack.Dispose();
            ProtocolStack = null;
        }

        #endregion Connect/Disconnect

        /// <summary>
        /// Entry point for received callback data. While the stack is down, the data is dropped and
        /// an error is logged.
        /// </summary>
        public void ProcessRequest(string data)
        {
            if (Protocol == null)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot process the request, protocol is not initialized.");
                return;
            }
            Protocol.ProcessRequest(data);
        }
    }
}
