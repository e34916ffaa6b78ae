/*
 * Builds the protocol stack for an outgoing TCP P2P connection. Layers are pushed bottom-up, and
 * that order fixes how data passes through them: a TCP client to the configured remote host and
 * port, an SSL client with the configured certificate, Etx03 framing, keep-alive, the P2P encoder
 * and multi-send on top. Both constructors run the same setup, which reads Conf.ClientConfig and
 * Conf.ClientCertificate.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("P2P Client TCP")]
    public class OzP2PLink_ClientTransport_TCP : OzProtocolStack
    {
        #region Properties
        /// <summary>
        /// A cast of the base Config, valid only when the stack was built with an
        /// OzConf_P2PLink_ClientTransport.
        /// </summary>
        public OzConf_P2PLink_ClientTransport Conf { get { return (OzConf_P2PLink_ClientTransport)(this.Config); } }
        public OzP_TCPClient TCPClient { get; private set; }
        #endregion

        #region Constructors
        public OzP2PLink_ClientTransport_TCP()
        {
            initClientTransport();
        }

        public OzP2PLink_ClientTransport_TCP(OzConf_P conf)
            : base(conf)
        {
            initClientTransport();
        }

        protected void initClientTransport()
        {
            // client TCP transport adapter
            TCPClient = (OzP_TCPClient)Push(
                typeof(OzP_TCPClient),
                OzP_TCPClient.CreateConfig("P2P Client (UDP)",
                    Conf.ClientConfig.RemoteHost,
                    Conf.ClientConfig.RemotePort,
                    true
                    )
                );
            // A 30000 ms connect timeout, the same value the listener stacks are given.
            TCPClient.Config.ConnectTimeoutInMilliSeconds = 30000;
            TCPClient.LogFormatter = new OzLogFormatter_PlainText();
            TCPClient.M.LogSource = OzFeatureP2PTransport.Instance.LogSource;

            OzP_SSL sslClient = Push(
                typeof(OzP_SSL),
                OzP_SSL.CreateClientConfig(Conf.ClientCertificate.X509Cert, Conf.ClientConfig.RemoteHost)
                ) as OzP_SSL;
            sslClient.OnValidateCert += (object sender, OzCertValidationArgs args) => args.AcceptCertificate = true;

            Push(typeof(OzP_Etx03));

            // treat Transport_TCP and KeepAlive as One Way (no processing Commands)
            OzConf_P_KeepAlive keepAliveConfig;
            // Same keep-alive values as the server stack: 15-second period, pings on,
            // KeepConnectionEnabled off, reconnect increment on.
            keepAliveConfig = new OzConf_P_KeepAlive("Connection management");
            keepAliveConfig.TimerConfig.KeepAlivePeriod_Sec = 15;
            keepAliveConfig.TimerConfig.KeepalivePingsEnabled = true;
            keepAliveConfig.TimerConfig.KeepConnectionEnabled = false;
            keepAliveConfig.TimerConfig.ReconnectPeriodIncrement = true;
            Push(typeof(OzP_KeepAlive), keepAliveConfig);

            // handle common chat message handling
            Push(typeof(OzP_P2PTransport_Encoder));

            // Multi Send
            Push(typeof(OzP_MultiSendS2S));
        }
        #endregion

        protected override string GetLocalEP()
        {
            // Both endpoints come from the TCP layer at the bottom, not from the SSL or framing
            // layers above it.
            return TCPClient.LocalEndPoint;
        }

        protected override string GetRemoteEP()
        {
            return TCPClient.RemoteEndPoint;
        }
    }
}
