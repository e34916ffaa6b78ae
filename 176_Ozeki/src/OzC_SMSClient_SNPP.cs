/*
 * Implements an SMS client connection that speaks SNPP over TCP by building a three-layer protocol
 * stack from its configuration. On connect, the stack is built from the TCP client, SNPP and
 * segmentation sub-configurations, its events are subscribed, and it is connected. On disconnect,
 * events are unsubscribed and the stack is disconnected and disposed. All settings come from an
 * OzConf_C_SMSClient_SNPP, read through ConfigOfSNPPClient, and CreateDefaultConfig builds one
 * with preset values.
 */
using Ozeki;
using System.Runtime.Serialization;


    namespace Ozeki
    {
        //--------------------------------------------------------------------------
        [DataContract(Name = "OzC_SMSClient_SNPP", Namespace = "Ozeki")]
        [OzA_NiceTypeName("SNPP client", ShortName = "SNPP client")]
        //--------------------------------------------------------------------------
        public class OzC_SMSClient_SNPP : OzC_SMSClient, IOzSMSNetConnection, IOzMonitored
        {

            #region PUBLIC

            //------------------------------------------------------------------------------
            public override OzConnectionMode ConnectionMode { get { return OzConnectionMode.Client; } }

            #endregion

            #region CONSTRUCTORS
            //------------------------------------------------------------------------------
            public OzC_SMSClient_SNPP()
                : base()
            {
            }

            /// <summary>
            /// Sets the configuration directly, so the preset values from CreateDefaultConfig are
            /// not applied by this constructor.
            /// </summary>
            public OzC_SMSClient_SNPP(OzConf_C_SMSClient_SNPP config)
                : base()
            {
                base.Config = config;
            }
            #endregion

            //------------------------------------------------------------------------------
            public OzConf_C_SMSClient_SNPP ConfigOfSNPPClient
            {
                // Returns null when Config holds some other type, and the members below that use
                // this property would then throw.
                get { return Config as OzConf_C_SMSClient_SNPP; }
            }

            //------------------------------------------------------------------------------
            protected override void CreateDefaultConfig()
            {
                OzConf_C_SMSClient_SNPP defconf = new OzConf_C_SMSClient_SNPP();
                // Default values are remote port 444, keep-connection enabled, and a reconnect
                // period of 5 seconds.
                defconf.TcpClientConfig.RemotePort = 444;
                defconf.SNPPClientConfig.TimerConfig.KeepConnectionEnabled = true;
                defconf.SNPPClientConfig.TimerConfig.ReconnectPeriod_Sec = 5;
                Config = defconf;
            }


            public override string ConfigDescription
            {
                // Describes the connection by the remote endpoint name from the TCP client
                // settings.
                get { return this.ConfigOfSNPPClient.TcpClientConfig.RemoteEndPointName; }
            }

            //------------------------------------------------------------------------------
            protected override void PerformConnect2()
            {
                // A new stack is built on each connect, and the segmentation layer's ID is set to
                // this connection's ID before Connect is called.
                createProtocolStack();
                ConfigOfSNPPClient.SegmentationConfig.ID = ID;
                ProtocolStack.Connect();
            }

            private void createProtocolStack()
            {
                // Layers are pushed in the order TCP client, SNPP, segmentation, and each gets its
                // own sub-configuration from the client config.
                ProtocolStack = new OzProtocolStack();
                OzP_TCPClient pTCPClient = ProtocolStack.Push(typeof(OzP_TCPClient), ConfigOfSNPPClient.TcpClientConfig) as OzP_TCPClient;
                ProtocolStack.Push(typeof(OzP_SNPP), ConfigOfSNPPClient.SNPPClientConfig);
                ProtocolStack.Push(typeof(OzP_SAR), ConfigOfSNPPClient.SegmentationConfig);
                ProtocolStack.LogSource = LogSource;
                // Events are subscribed only after all layers exist; communication logging is then
                // switched on in the TCP layer's config.
                subscribeEvents();
                pTCPClient.Config.CanLogCommunication = true;
            }

            //------------------------------------------------------------------------------
            protected override void PerformDisconnect()
            {
                disposeProtocolStack();
            }

            private void disposeProtocolStack()
            {
                // Returns at once when there is no stack, so a second call after teardown does
                // nothing.
                if (ProtocolStack == null) return;
                // Events are detached first, then the stack is disconnected, disposed, and the
                // reference is cleared.
                unsubscribeEvents();
                ProtocolStack.Disconnect();
                ProtocolStack.Dispose();
                ProtocolStack = null;
            }

        }
    }
