/*
 * Holds the single, lazily created instance of this feature. While the feature is started, the
 * upload client's outgoing-message interceptor sits in the chat client's send path, and DoStop
 * takes it out again. The private constructor creates one log source, writes it to a file in a P2P
 * subfolder and keeps it out of the system log. It then points both the download and the upload
 * log fields at that same source, so all three log to one place. The feature's only dependency is
 * the my-computer feature.
 */
using System.IO;
using System.Security.Cryptography;
using Ozeki;

namespace Ozeki
{
	[OzA_NiceTypeName("P2P file exchange client")]
    public class OzFeatureP2PFileExchangeClient : OzFeature
	{
        #region Singleton-specific members
        private static readonly object _sync = new object();
        private static OzFeatureP2PFileExchangeClient _instance;

        /// <summary> Returns the current instance. Creates an instance if it was not done before. </summary>
        public static OzFeatureP2PFileExchangeClient Instance
        {
            get
            {
                // Double-checked locking: once the instance exists, the unlocked test skips the
                // lock. The second test inside the lock stops two threads that both saw null from
                // each creating an instance.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzFeatureP2PFileExchangeClient();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzFeatureP2PFileExchangeClient()
        {
            // Order matters here: the download and upload setups copy M.LogSource, so they must
            // run after setupLogging has assigned it, or they would copy the earlier value.
            setupLogging();
            setupLoggingFileDownload();
            setupLoggingFileUpload();
        }
		#endregion

        public OzLogSource LogSourceDownload;
        public OzLogSource LogSourceUpload;
		
		protected override OzFeature[] DoGetDependencies()
		{
            return new[] { OzFeatureMyComputer.Instance };
        }

		protected override void DoStart()
		{
            //Start intercepting outgoing messages
            OzChatClient.Instance.RegisterSendInterceptor(OzP2P_FileUploadClient.Instance.InterceptOutgoingMessage);
        }

		protected override void DoStop()
		{
            // This passes the same method group on the same upload client instance as DoStart, so
            // the delegate compares equal to the one that was registered and can be removed.
            OzChatClient.Instance.UnRegisterSendInterceptor(OzP2P_FileUploadClient.Instance.InterceptOutgoingMessage);
        }

        private void setupLogging()
		{
			this.M.LogSource = OzLogSource.Create(this.EntityDescription.NiceTypeName);
			OzLogConsumerFile.CreateLogFile(this.M.LogSource, Path.Combine("P2P", "P2P file exchange client"));
			OzSystemLogger.ExcludeFromSyslog(this.M.LogSource);
		}

        private void setupLoggingFileDownload()
        {
            LogSourceDownload = M.LogSource;
        }

        private void setupLoggingFileUpload()
        {
            LogSourceUpload = M.LogSource;
        }
    }
}
