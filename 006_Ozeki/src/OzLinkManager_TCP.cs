using Ozeki;
using System;
using System.Linq;

namespace Ozeki
{
    public class OzLinkManager_TCP : OzLinkManager
    {
        private static readonly object sync = new object();
        private static OzLinkManager_TCP _instance = null;

        public override bool IsCompatibleEndpoint(string remoteEndPoint)
        {
            if (remoteEndPoint.StartsWith("tcp://"))
            {
                return true;
            }

            if (!remoteEndPoint.Contains("://"))
            {
                return true;
            }

            return false;
        }

        public static OzLinkManager_TCP Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzLinkManager_TCP();
                        }
                    }
                }

                return _instance;
            }
        }

        protected override void setDefaultItemManager()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzP2PLink_TCP), this, true);
        }

        protected override OzProtocolStack createClientLinkToRemoteStation(string remoteEndpoint)
        {
            if (string.IsNullOrEmpty(remoteEndpoint))
            {
                return null;
            }

            string host;
            int port;

            // Host and port are parsed from the endpoint, and the manager's own ID becomes the
            // station ID used for the client certificate.
            CyneTraStrings.GetHostPort(remoteEndpoint, out host, out port);

            OzConf_P2PLink_ClientTransport config = new OzConf_P2PLink_ClientTransport(
                  host
                , port
                , ID
              );

            return new OzP2PLink_ClientTransport_TCP(config);
        }

        protected override void createListener(OzConf_Chat config)
        {
            OzP server = CreateServer(config);
            server.LogSource = this.M.LogSource;

            // Added to LocalServers before subscribing, and given the manager's log source so its
            // entries land in the manager's log.
            LocalServers.Add(server);
            subscribeForLocalServerEvents(server);

            OzLogger.Log(M.LogSource, LogLevel.Information, "Creating P2P subsystem. Listening for incoming connections on TCP port " + config.ServerConfig.ListenPort);
        }

        public static OzP CreateServer(OzConf_Chat config)
        {
            // Only the listen port is taken from the caller's config into a fresh one; the stack's
            // ID is the local station ID and the connect timeout is 30000 ms, i.e. 30 s.
            OzConf_Chat serverConfig = new OzConf_Chat();
            serverConfig.ServerConfig = new OzConf_P_Server("Chatserver (TCP)");
            serverConfig.ServerConfig.ListenPort = config.ServerConfig.ListenPort;
            OzP2PLink_ServerTransport_TCP server = new OzP2PLink_ServerTransport_TCP(serverConfig)
            {
                ID = OzFeatureMyComputer.StationID
            };
            server.Config.Name = "Chatserver (TCP)";
            server.Config.ConnectTimeoutInMilliSeconds = 30000;

            return server;
        }
    }
}
