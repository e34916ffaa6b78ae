/*
 * Builds the protocol stack for the listening side of TCP P2P links, pushing the same layers in
 * the same order as the client stack. The TCP server listens on Conf.ServerConfig.ListenPort. The
 * SSL layer is set up with the local station certificate from OzFeatureEncryption.
 */
using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
    #region OzP2PLink_ServerTransport_TCP
    [OzA_NiceTypeName("P2P Server TCP")]
    public class OzP2PLink_ServerTransport_TCP : OzProtocolStack
    {
        #region Properties
        /// <summary>
        /// A cast of the base Config, valid only when the stack was built with an OzConf_Chat.
        /// </summary>
        public OzConf_Chat Conf { get { return (OzConf_Chat)(this.Config); } }
        public OzP_TCPServer TCPServer { get; private set; }
        #endregion

        #region Constructors
        public OzP2PLink_ServerTransport_TCP()
        {
            InitServerTransport();
        }

        public OzP2PLink_ServerTransport_TCP(OzConf_P conf)
            : base(conf)
        {
            InitServerTransport();
        }

        public OzP2PLink_ServerTransport_TCP(OzClientManager clientManager, OzConf_P conf)
            : base(clientManager, conf)
        {
            InitServerTransport();
        }

        /// <summary>
        /// All three constructors end here, so Conf must already be set; its
        /// ServerConfig.ListenPort is the only value read from it.
        /// </summary>
        private void InitServerTransport()
        {
            // server TCP transport adapter
            TCPServer =
                (OzP_TCPServer)Push(
                typeof(OzP_TCPServer),
                OzP_TCPServer.CreateConfig(
                    "P2P Server (TCP)",
                    Conf.ServerConfig.ListenPort,
                    "TCP Server",
                    false
                    )
                );

            // SSL push
            X509Certificate2 cert = OzFeatureEncryption.Certificate.X509Cert;

            // The server side presents the local station's certificate, while the client side
            // presents the one loaded by OzConf_P2PLink_ClientTransport.
            Push(typeof(OzP_SSL),
                OzP_SSL.CreateServerConfig(cert));

            // this layer sits between TCP/SSL (Transport_TCP) and the rest of P2P tranport
            // EtxStx Delimiter layer
            Push(typeof(OzP_Etx03));

            // treat Transport_TCP and KeepAlive as One Way (no processing Commands)
            OzConf_P_KeepAlive keepAliveConfig;
            // Same keep-alive values as the client stack: 15-second period, pings on,
            // KeepConnectionEnabled off, reconnect increment on.
            keepAliveConfig = new OzConf_P_KeepAlive("Connection management");
            keepAliveConfig.TimerConfig.KeepConnectionEnabled = false;
            keepAliveConfig.TimerConfig.KeepalivePingsEnabled = true;
            keepAliveConfig.TimerConfig.KeepAlivePeriod_Sec = 15;
            keepAliveConfig.TimerConfig.ReconnectPeriodIncrement = true;
            Push(typeof(OzP_KeepAlive), keepAliveConfig);

            // handle common chat message handling
            Push(typeof(OzP_P2PTransport_Encoder));

            // Multi Send
            Push(typeof(OzP_MultiSendS2S));
        }
        #endregion
    }
    #endregion
}
