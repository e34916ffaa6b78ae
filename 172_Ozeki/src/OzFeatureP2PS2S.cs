/*
 * Defines the singleton feature that brings up the server-to-server layer. It depends on the local
 * computer and P2P transport features, creates the local station and its logging during
 * initialization, and on start applies an optional redirect target before starting the relay
 * manager, local station and remote station manager. The static transport and link-availability
 * slots are filled by the loader before use.
 */
using System.IO;

namespace Ozeki
{
    [OzA_NiceTypeName("P2PS2S")]
    public class OzFeatureP2PS2S : OzFeature
    {       
        /// <summary>
        /// The layer that is responsible for
        /// Transporting control messages between 
        /// two server nodes.
        /// </summary>
        public static IOzP2P_S2S_Transport S2S_Transport;

        public static IOzP2P_S2S_LinkAvailability S2S_LinkAvailability;

        public const string DomainControllerPrefix = "DomainController";
        public const string RelayControllerPrefix = "RelayController";
        public const bool LogDetails = true;

        /// <summary>
        /// Log source for logging data forwarding.
        /// </summary>
        public OzLogSource LogSourceDataForwarding;

        private static readonly object _sync = new object();

        /// <summary>
        /// The only instance of this class.
        /// </summary>
        public static OzFeatureP2PS2S Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                            _instance = new OzFeatureP2PS2S();
                    }
                }
                return _instance;
            }
        }
        private static OzFeatureP2PS2S _instance;

        private OzFeatureP2PS2S()
        {
            this.M.LogSource = OzLogSource.Create("P2PS2S");
        }

        /// <summary>
        /// Feature dependency.
        /// </summary>
        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[]
			{
                OzFeatureMyComputer.Instance,
                OzFeatureP2PTransport.Instance
            };
        }

        protected override void DoInitialize()
        {
            OzLocalStation.CreateInstance();

            setupLogging();
        }
        protected override void DoAddSitemapNodes()
        {
            OzSiteMap.Instance.AddDetailsPage<OzP2PRemoteStation>(true);
            base.DoAddSitemapNodes();
        }
        void setupLogging()
        {
            // OzLocalStation.CreateInstance in DoInitialize has to run first, because this line
            // assigns the station's log source through its Instance.
            OzLocalStation.Instance.M.LogSource = Instance.LogSource;

            // Data forwarding gets its own file log and is kept out of the system log.
            LogSourceDataForwarding = OzLogSource.Create("P2P_DataForwarding");
            OzLogConsumerFile.CreateLogFile(LogSourceDataForwarding, Path.Combine("P2P", "Logs", "P2P_S2S_Dataforwarding"));
            OzSystemLogger.ExcludeFromSyslog(LogSourceDataForwarding);
        }

        protected override void DoStop()
        {
            OzLocalStation.Instance.Stop();
            OzRelayManager.Instance.Stop();
        }

        void loadRedirectConfig()
        {
            applyRedirectConfig();
        }

        void applyRedirectConfig()
        {
            if (string.IsNullOrEmpty(OzFeatureP2PTransport.Config.RedirectTargetDomain))
            {
                return;
            }

            // Passing false skips the fresh-cache shortcut and queries the DNS servers, though a
            // stored record can still be returned if every server fails; a failed lookup leaves
            // any earlier redirect target in place.
            OzChatDNSRecord tempReferer = OzChatDNSClient.Instance.LookupDNSRecord(OzFeatureP2PTransport.Config.RedirectTargetDomain, false);
            if (tempReferer == null)
                return;

            OzRelayManager.Instance.RedirectIncomingRequestsTo = tempReferer;
        }

        protected override void DoStart()
        {
            // The redirect target is set before the relay manager starts, so it is already in
            // effect when the relay manager begins.
            loadRedirectConfig();

            OzRelayManager.Instance.Start();
            OzLocalStation.Instance.Start();
            
            OzP2PRemoteStationManager.Instance.Start();
        }
    }
}
