using Ozeki;
using System;

namespace Ozeki
{
    public class OzLinkManager_UDP : OzLinkManager
    {
        /// <summary>
        /// Set by createListener from the bottom layer of the server stack; it stays null if that
        /// layer is not an OzP_UDPServer.
        /// </summary>
        OzP_UDPServer UDPServer;

        private static readonly object sync = new object();
        private static OzLinkManager_UDP _instance = null;
        
        protected override OzProtocolStack createClientLinkToRemoteStation(string remoteEndpoint)
        {
            string host;
            int port;
            // Host and port are parsed from the endpoint and combined with the manager's ID as the
            // station ID, through the same config class the TCP manager uses.
            CyneTraStrings.GetHostPort(remoteEndpoint, out host, out port);

            OzConf_P2PLink_ClientTransport config = new OzConf_P2PLink_ClientTransport(
                host,
                port,
                ID);
            
            return new OzP2PLink_ClientTransport_UDP(config);
        }

        protected override void createListener(OzConf_Chat config)
        {
            OzP server = CreateServer(config);
            server.LogSource = this.M.LogSource;

            // The as-cast yields null instead of throwing when the bottom layer is another type.
            UDPServer = server.LayerBelowToTheBottom as OzP_UDPServer;

            LocalServers.Add(server);
            subscribeForLocalServerEvents(server);

            OzLogger.Log(M.LogSource, LogLevel.Information, "Creating P2P subsystem. Listening for incoming connections on UDP port " + config.ServerConfig.ListenPort);
        }

        public static OzP CreateServer(OzConf_Chat config)
        {
            // Built like the TCP server: only the listen port is copied from the caller, the local
            // station ID names the stack, and the connect timeout is 30000 ms.
            OzConf_Chat serverConfig = new OzConf_Chat();
            serverConfig.ServerConfig = new OzConf_P_Server("Chatserver (UDP)");
            serverConfig.ServerConfig.ListenPort = config.ServerConfig.ListenPort;
            OzP2PLink_ServerTransport_UDP server = new OzP2PLink_ServerTransport_UDP(serverConfig)
            {
                ID = OzFeatureMyComputer.StationID
            };
            server.Config.Name = "Chatserver (UDP)";
            server.Config.ConnectTimeoutInMilliSeconds = 30000;

            return server;
        }

        public override bool IsCompatibleEndpoint(string remoteEndPoint)
        {
            // Null or empty is rejected first; unlike the TCP manager, an endpoint without a
            // scheme is refused here, so "h:5000" goes to TCP.
            if (string.IsNullOrEmpty(remoteEndPoint))
            {
                return false;
            }

            if (remoteEndPoint.StartsWith("udp://"))
            {
                return true;
            }

            return false;
        }

        public static OzLinkManager_UDP Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzLinkManager_UDP();
                        }
                    }
                }

                return _instance;
            }
        }

        protected override void setDefaultItemManager()
        {
            // Makes this manager the default owner of OzP2PLink_UDP items, the counterpart of the
            // TCP registration.
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzP2PLink_UDP), this, true);
        }
    }
}
