/*
 * Connects to an SMS center as a CIMD2 client by building a layered protocol stack from one
 * composite config object. Each connect builds a fresh stack, gives the segmentation config this
 * client's ID, and connects it. Disconnecting turns off keep-alive, closes the connection, unhooks
 * events and disposes the stack. The ProtocolStack field is shared by connect and disconnect: it
 * is null between a disconnect and the next connect. Host and ConfigDescription both show the
 * configured host and port, joined by a colon.
 */
using System.Runtime.Serialization;

namespace Ozeki {
    [OzA_NiceTypeName( "CIMD2 client", ShortName = "CIMD2 client" )]
    [OzA_Icon( "OzSMSClient_SMPP.svg", Mini16x16 = "RadioTower_top_menu.svg" )]
    [OzA_FormHeader( DescriptionLabel = "Please enter the CIMD2 client connection details to use, when sending SMS messages." )]
    [OzA_Description( "The CIMD2 (Computer Interface to Message Distribution) protocol can be used to connect your PC directly to the Short Message Service Center (SMSC) of the GSM service provider. This way you can send and receive SMS messages over the Internet or a private IP network.",
                      DescriptionTitle = "IP SMS connections (SMS)", Order = -995 )]
    [DataContract( Name = "OzC_SMSClient_CIMD2", Namespace = "Ozeki" )]
    public partial class OzC_SMSClient_CIMD2 : OzC_SMSClientSSL, IOzSMSNetConnection, IOzMonitored
    {
        /// <summary>
        /// ConnectionMode of Communciator
        /// </summary>
        public override OzConnectionMode ConnectionMode {
            get { return OzConnectionMode.Client;  }
        }

        [OzA_Details_ControlTable( "Connect to", Section = "Connection" )]
        public string Host {
            get { return ConfigOfCimd2Client.TcpClientConfig.RemoteHost + ":" + ConfigOfCimd2Client.TcpClientConfig.RemotePort; }
        }


        [OzA_Details_ControlTable( "Login", Section = "Connection" )]
        public string SystemID {
            get { return ConfigOfCimd2Client.Cimd2.Username; }
        }
        
        public OzConf_C_SMSClient_CIMD2 ConfigOfCimd2Client
        {
            // The as-cast yields null if Config is some other config type, so every member that
            // goes through this property would then throw a NullReferenceException.
            get { return Config as OzConf_C_SMSClient_CIMD2; }
        }

        /// <summary>
        /// Defaults are remote port 9560 and keep-alive on, with a reconnect every 5 seconds.
        /// </summary>
        protected override void CreateDefaultConfig() {
            OzConf_C_SMSClient_CIMD2 config = new OzConf_C_SMSClient_CIMD2();
            // This overrides the true that the config constructor sets, so a default client logs
            // at the checksum layer but not at the TCP layer.
            config.TcpClientConfig.CanLogCommunication = false;
            config.ChecksumConfig.CanLogCommunication = true;
            config.TcpClientConfig.RemotePort = 9560;
            config.Cimd2.TimerConfig.KeepConnectionEnabled = true;
            config.Cimd2.TimerConfig.ReconnectPeriod_Sec = 5;
            Config = config;
        }


        public override string ConfigDescription {
            get { return ConfigOfCimd2Client.TcpClientConfig.RemoteHost + ":" + ConfigOfCimd2Client.TcpClientConfig.RemotePort; }
        }


        protected override void PerformConnect2() {
            createProtocolStack();
            // Set after the SAR layer was pushed with this same config object, but before Connect
            // starts the stack.
            ConfigOfCimd2Client.SegmentationConfig.ID = ID; 
            ProtocolStack.Connect();
        }

        /// <summary>
        /// A new stack on every connect. Layers bottom-up: TCP, optional SSL, STX/ETX framing, the
        /// checksum layer, CIMD2, then segmentation on top, whose events subscribeEvents wires.
        /// </summary>
        private void createProtocolStack() {
            ProtocolStack = new OzProtocolStack();
            ProtocolStack.Push( typeof( OzP_TCPClient ), ConfigOfCimd2Client.TcpClientConfig );
            // When used, the SSL layer sits directly above TCP and below the STX/ETX framing.
            if ( UseSSL )
                InitSSLProtocolLayer();
            ProtocolStack.Push( typeof( OzP_Etx0203 ) );
            ProtocolStack.Push( typeof( OzP_CIMD2_ChecksumCalculator ), ConfigOfCimd2Client.ChecksumConfig );
            // The cast requires OzP_CIMD2 to derive from OzP_KeepAlive. Keep-alive is forced on
            // here whatever the stored setting says, and PerformDisconnect turns it off again.
            OzP_KeepAlive cimd2 = (OzP_KeepAlive)ProtocolStack.Push( typeof( OzP_CIMD2 ), ConfigOfCimd2Client.Cimd2 );
            cimd2.ConfigKeepAlive.TimerConfig.KeepConnectionEnabled = true;
            ProtocolStack.Push( typeof( OzP_SAR ), ConfigOfCimd2Client.SegmentationConfig );
            ProtocolStack.LogSource = LogSource;
            ProtocolStack.ID = ID;
            subscribeEvents();
        }

        protected override void PerformDisconnect() {
            // A disconnect before any connect, or a repeated disconnect, does nothing.
            if ( ProtocolStack == null ) return;

            ((OzP_KeepAlive)ProtocolStack.Find(typeof(OzP_CIMD2))).ConfigKeepAlive.TimerConfig.KeepConnectionEnabled = false;
            ProtocolStack.Disconnect();
            disposeProtocolStack();
        }

        private void disposeProtocolStack() {
            if ( ProtocolStack == null ) return;
            // Events are unhooked first, so anything the stack raises while it shuts down does not
            // reach this client.
            unsubscribeEvents();
            ProtocolStack.Disconnect();
            ProtocolStack.Dispose();
            // Nulling the field makes later disconnects return early, and it makes the next
            // connect build a new stack.
            ProtocolStack = null;
        }

        public OzC_SMSClient_CIMD2()
        {
        }

        public OzC_SMSClient_CIMD2(OzConf_C_SMSClient_CIMD2 config)
        {
            Config = config;
        }

    }
}
