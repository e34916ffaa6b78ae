/*
 * Singleton feature that hooks the P2P file-upload client into outgoing chat messages: starting it
 * registers OzP2P_FileUploadClient's interceptor with the chat client, and stopping it unregisters
 * the same method. It depends only on OzFeatureMyComputer. Construction creates one file-backed
 * log source that is excluded from syslog, and the download and upload log sources both point at
 * it.
 */
using System.IO;

namespace Ozeki {
    [OzA_NiceTypeName("P2P file exchange client")]
    public class OzFeatureP2PFileExchangeClient : OzFeature {
        public OzLogSource LogSourceDownload;
        public OzLogSource LogSourceUpload;
        protected override OzFeature[] DoGetDependencies() {
            return new OzFeature[] {
                OzFeatureMyComputer.Instance
            };
        }
        /// <summary>
        /// Start and stop pass the same instance method, so the unregister in DoStop refers to the
        /// interceptor registered here.
        /// </summary>
        protected override void DoStart() {
            OzChatClient.Instance.RegisterSendInterceptor(OzP2P_FileUploadClient.Instance.InterceptOutgoingMessage);
        }
        protected override void DoStop() {
            OzChatClient.Instance.UnRegisterSendInterceptor(OzP2P_FileUploadClient.Instance.InterceptOutgoingMessage);
        }
        #region Singleton pattern
        private static readonly object _sync = new object();
        private static OzFeatureP2PFileExchangeClient _instance;
        public static OzFeatureP2PFileExchangeClient Instance {
            get {
                if (_instance != null) return _instance;
                lock (_sync) {
                    if (_instance != null) return _instance;
                    _instance = new OzFeatureP2PFileExchangeClient();
                }
                return _instance;
            }
        }
        /// <summary>
        /// The order matters: the two helpers below copy the log source, so setupLogging must
        /// create it first.
        /// </summary>
        private OzFeatureP2PFileExchangeClient() {
            setupLogging();
            setupLoggingFileDownload();
            setupLoggingFileUpload();
        }
        private void setupLogging() {
            M.LogSource = OzLogSource.Create(EntityDescription.NiceTypeName);
            OzLogConsumerFile.CreateLogFile(M.LogSource, Path.Combine("P2P", "P2P file exchange client"));
            OzSystemLogger.ExcludeFromSyslog(M.LogSource);
        }
        /// <summary>
        /// The download and upload fields hold the same source, so both streams go to one log file.
        /// </summary>
        private void setupLoggingFileDownload() {
            LogSourceDownload = M.LogSource;
        }
        private void setupLoggingFileUpload() {
            LogSourceUpload = M.LogSource;
        }
        #endregion
    }
}
