using System;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Link manager handling both TCP and UDP links. The decision between which of the two protocols to use is based on the URI scheme of the endpoint.
    /// </summary>
    public class OzLinkManager_Combined : OzLinkManager
    {
        private OzP tcpServer;
        private OzP udpServer;
        private static readonly object sync = new object();
        private static OzLinkManager_Combined _instance;
        public static OzLinkManager_Combined Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzLinkManager_Combined();
                        }
                    }
                }
                return _instance;
            }
        }

        protected override void setDefaultItemManager()
        {
            // This registers this manager as the default item manager for OzP2PLink items.
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzP2PLink), this, true);
        }

        /// <summary>
        /// Returns whether the remote endpoint is compatible with this transport provider. E.g. with TCP link its scheme needs to be tcp://
        /// </summary>
        public override bool IsCompatibleEndpoint(String remoteEndPoint)
        {
            if (remoteEndPoint.StartsWith("tcp://"))
            {
                return true;
            }

            if (remoteEndPoint.StartsWith("udp://"))
            {
                return true;
            }

            if (!remoteEndPoint.Contains("://"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null or empty endpoint yields no stack.
        /// </summary>
        protected override OzProtocolStack createClientLinkToRemoteStation(String remoteEndpoint)
        {
            if (String.IsNullOrEmpty(remoteEndpoint))
            {
                return null;
            }

            String host;
            int port;
            CyneTraStrings.GetHostPort(remoteEndpoint, out host, out port);
            
            OzConf_P linkTarget = new OzConf_P2PLink_ClientTransport(host, port, this.ID);

            if (remoteEndpoint.StartsWith("udp://"))
            {
                return new OzP2PLink_ClientTransport_UDP(linkTarget);
            }

            return new OzP2PLink_ClientTransport_TCP(linkTarget);
        }


        /// <summary>
        /// This method only supposed to be called for initialization
        /// </summary>
        /// <param name="config">The overall config to initialize the listener from</param>
        protected override void createListener(OzConf_Chat config)
        {
            // Both listeners are built from the same config, so TCP and UDP share ListenPort, as
            // the log line states.
            createTCPListener(config);
            createUDPListener(config);

            OzLogger.Log(this.M.LogSource, LogLevel.Info, "Creating P2P subsystem. Listening for incoming connections on TCP and UDP port " + config.ServerConfig.ListenPort);
        }

        private void createTCPListener(OzConf_Chat config)
        {
            tcpServer = OzLinkManager_TCP.CreateServer(config);
            tcpServer.LogSource = this.M.LogSource;
            // Servers are added to LocalServers and subscribed so that their incoming links are
            // managed and their events reach this manager.
            this.LocalServers.Add(tcpServer);

            subscribeForLocalServerEvents(tcpServer);
        }

        private void createUDPListener(OzConf_Chat config)
        {
            udpServer = OzLinkManager_UDP.CreateServer(config);
            udpServer.LogSource = this.M.LogSource;
            this.LocalServers.Add(udpServer);
            
            subscribeForLocalServerEvents(udpServer);
        }
    }
}
