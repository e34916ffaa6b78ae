/*
 * Feature that serves conversation synchronization by inserting the conversation synchronizer
 * request filter into the web server GUI during initialization. It depends on the MyComputer and
 * Webserver features. It is a lazily created singleton whose private constructor sets up a
 * "ConvSyncServ" log source with its own file under P2P, kept out of syslog.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Conversatin synchronizer server")]
    public class OzFeatureConversationSynchronizerServer : OzFeature
    {
        protected override void DoInitialize()
        {
            // The boot line is written to the file exchange server's log source, not this
            // feature's, so reading it also forces that singleton to be created.
            OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource, LogLevel.Information, "------------------- Boot ----------------");
            OzWebserverGui.Instance.InsertFilter(OzHttpRequestFilterConversatinSynchronizer.Instance);
            base.DoInitialize();
        }

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { OzFeatureMyComputer.Instance, OzFeatureWebserver.Instance };
        }

        protected override void DoStart()
        {
            base.DoStart();
        }

        protected override void DoStop()
        {
            base.DoStop();

        }

        private static readonly object _sync = new object();
        private static OzFeatureConversationSynchronizerServer _instance;
        public static OzFeatureConversationSynchronizerServer Instance
        {
            get
            {
                // Double-checked locking: the unlocked test skips the lock once created, and the
                // second test inside the lock stops two threads from both constructing.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzFeatureConversationSynchronizerServer();
                        }
                    }
                }

                return _instance;
            }
        }

        private OzFeatureConversationSynchronizerServer()
        {

            setupLogging();
        }
        private void setupLogging()
        {
            // Must run before anything logs through M.LogSource, which is why the constructor
            // calls it.
            this.M.LogSource = OzLogSource.Create("ConvSyncServ");
            OzLogConsumerFile.CreateLogFile(this.M.LogSource, System.IO.Path.Combine("P2P", "ConvSyncServ"));
            OzSystemLogger.ExcludeFromSyslog(this.M.LogSource);
        }
        
    }
}
