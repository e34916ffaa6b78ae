/*
 * Connects to an Android phone running the SMS client app by building a layered protocol stack on
 * each connect and tearing it down on disconnect. CreateDefaultConfig installs an
 * OzConf_C_SMSClient_Android, and PerformConnect2 hands that config's TCP and Android SMS sections
 * to the layers it pushes, then connects the stack. PerformDisconnect reverses this. The component
 * always reports itself as a client that asks only for delivery reports.
 */
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_Icon("android.svg", Mini16x16 = "android.svg")]
    [OzA_NiceTypeName("Android SMS client", ShortName = "Android client")]
    [OzA_FormHeader(DescriptionLabel = "Please setup your Android SMS client. The app can be download from <a href=\"https://mobile-client.example\" target=\"_blank\">https://mobile-client.example</a>.")]
    [OzA_Description(DescriptionTitle = "Wireless connections (SMS, MMS)", Order = -990, Description = "The Android SMS client connection can be used to send SMS messages through an Android smartphone. Download the Android SMS app from the following URL to turn your Android mobile into an SMS modem: <a href=\"https://mobile-client.example\" target=\"_blank\">https://mobile-client.example</a>.")]
    [DataContract(Namespace = "Ozeki", Name = "OzC_SMSClient_Android")]
    class OzC_SMSClient_Android : OzC_SMSClient, IOzSMSConnection
    {
        protected override void CreateDefaultConfig()
        {
            var conf = new OzConf_C_SMSClient_Android();
            conf.CanLogMessagingEvents = true; // The purpose of this component is to send/receive SMS messages
            
            Config = conf;
        }

        /// <summary>
        /// Hard cast: this throws InvalidCastException if Config has been replaced with an object
        /// of another type, and returns null only when Config is null.
        /// </summary>
        public OzConf_C_SMSClient_Android Conf_C_SMSClient_TcpAndroid { get { return (OzConf_C_SMSClient_Android)Config; } }

        public override OzConnectionMode ConnectionMode { get { return OzConnectionMode.Client; } }

        public override OzDeliveryReportMethod IsDeliveryReportRequested()
        {
            return OzDeliveryReportMethod.ReportOnly;
        }

        protected override void PerformConnect2()
        {
            createProtocolStack();
            ProtocolStack.Connect();
        }

        /// <summary>
        /// Layers are pushed in a fixed order: TCP client first, then Etx03 with no config object
        /// of its own, then AndroidSMS. Event handlers are attached before PerformConnect2 calls
        /// Connect.
        /// </summary>
        void createProtocolStack()
        {
            ProtocolStack = new OzProtocolStack();
            ProtocolStack.ID = ID;
            ProtocolStack.LogSource = LogSource;

            ProtocolStack.Push(typeof(OzP_TCPClient), Conf_C_SMSClient_TcpAndroid.TcpClientConfig);
            ProtocolStack.Push(typeof(OzP_Etx03)).Config.CanLogCommunication = CanLogCommunication;
            ProtocolStack.Push(typeof(OzP_AndroidSMS), Conf_C_SMSClient_TcpAndroid.AndroidSMSConfig).Config.CanLogCommunication = CanLogCommunication;

            subscribeEvents();
        }

        protected override void PerformDisconnect()
        {
            disposeProtocolStack();
        }

        void disposeProtocolStack()
        {
            // The null check makes a second disconnect, or one before any connect, do nothing, and
            // clearing the field at the end keeps that true.
            if (ProtocolStack == null) return;

            unsubscribeEvents();
            ProtocolStack.Disconnect();
            ProtocolStack.Dispose();
            ProtocolStack = null;
        }
    }
}
