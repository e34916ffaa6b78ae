/*
 * Answers P2P service queries by checking the chat services (OzSrvChat) held by OzSrvManager, and
 * starts and stops the local P2P services. DoRegisterTypes makes OzSrvManager the default manager
 * for OzSrvChat, and DoInitialize creates the OzSrvP2PManager instance that DoStart and DoStop
 * rely on. DoStart returns early when OzFeatureP2P.S2S_LinkAvailability is null. Otherwise it
 * starts the local services and subscribes to network connection events, on which chat services
 * marked ConnectOnStartup are reconnected. DoStop always stops the services and unsubscribes,
 * whether or not DoStart got past its early return.
 */
using System;
using System.Linq;

namespace Ozeki
{
    [OzA_NiceTypeName("P2P server")]
    public class OzFeatureP2PServer : OzFeature, IOzP2P_ServiceProvider
    {
        /// <summary>
        /// The domain argument is not used: the result is true as soon as any chat service has
        /// domain service enabled. For example, with two chat services where only the second has
        /// the flag set, the loop returns true on the second.
        /// </summary>
        public bool ProvidesDomainService(string domain)
        {
            foreach (var srv in OzSrvManager.Instance.Select().Where(x => x is OzSrvChat).Query())
            {
                if (((OzSrvChat)srv).Config.ProvidesDomainService)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Like ProvidesDomainService but checks the relay flag, and it also ignores the domain.
        /// </summary>
        public bool ProvidesRelayService(string domain)
        {
            foreach (var srv in OzSrvManager.Instance.Select().Where(x => x is OzSrvChat).Query())
            {
                if (((OzSrvChat)srv).Config.ProvidesRelayService)
                {
                    return true;
                }
            }
            return false;
        }

        private void Instance_OnNetworkConnectionEstablished(object sender, EventArgs e)
        {
            // Only chat services set to connect on startup are cycled when the network comes up.
            foreach (var srv in OzSrvManager.Instance.Select().Where(x => x is OzSrvChat && x.ConnectOnStartup).Query())
            {
                // Disconnecting first makes Connect start from a fresh connection rather than one
                // opened before the network was available.
                srv.Disconnect();
                srv.Connect();
            }
        }

        protected override void DoInitialize()
        {
            OzSrvP2PManager.CreateInstance();
        }


        protected override void DoRegisterTypes()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzSrvChat), OzSrvManager.Instance, true);
        }
        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { OzFeatureMyComputer.Instance, OzFeatureP2P.Instance };
        }

        public OzSrvChat GetFirstSrvChat()
        {
            // Returns the first chat service that provides domain service, or null if there is
            // none.
            OzSrv srv = OzSrvManager.Instance.FirstOrDefault(x => x is OzSrvChat && ((OzSrvChat)x).Config.ProvidesDomainService);
            if (srv == null)
            {
                return null;
            }
            return srv as OzSrvChat;
        }

        public OzSrvChat IsDirectoryServerOf(string domain)
        {
            // The name test uses ordinary string equality, which is case-sensitive: a service
            // named "Example.com" does not match the domain "example.com".
            OzSrv srv = OzSrvManager.Instance.FirstOrDefault(x => x is OzSrvChat
                && ((OzSrvChat)x).Config.ProvidesDomainService
                && ((OzSrvChat)x).Name == domain);
            if (srv == null)
            {
                return null;
            }
            return srv as OzSrvChat;
        }

        protected override void DoStart()
        {
            // Without S2S link availability nothing is started and no handler is attached.
            if (OzFeatureP2P.S2S_LinkAvailability is null)
                return;
            OzSrvP2PManager.Instance.StartLocalP2PServices();
            OzFeatureMyComputer.Instance.OnNetworkConnectionEstablished += Instance_OnNetworkConnectionEstablished;
        }

        protected override void DoStop()
        {
            OzSrvP2PManager.Instance.StopLocalP2PServices();
            OzFeatureMyComputer.Instance.OnNetworkConnectionEstablished -= Instance_OnNetworkConnectionEstablished;
        }

        private static readonly object _sync = new object();
        private static OzFeatureP2PServer _instance;
        public static OzFeatureP2PServer Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzFeatureP2PServer();
                        }
                    }
                }

                return _instance;
            }
        }

        private OzFeatureP2PServer()
        {

            setupLogging();
        }
        private void setupLogging()
        {
            this.M.LogSource = OzLogSource.Create(this.EntityDescription.NiceTypeName);
            OzLogConsumerFile.CreateLogFile(this.M.LogSource, System.IO.Path.Combine("P2P", "P2P server"));
            OzSystemLogger.ExcludeFromSyslog(this.M.LogSource);
        }
    }
}
