using System;
using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// Feature class for the BlueTooth discovery feature.
    /// It creates the feature, and takes care of the feature manager and background worker registration steps.
    /// </summary>
    [OzA_NiceTypeName("BlueTooth")]
    public class OzFeatureBlueTooth : OzFeature
    {
        /// <summary>
        /// The object that is responsible for discovering Lego devices attached to bluetooth serial ports.
        /// </summary>
        public OzBlueToothDiscovery Discovery;
        /// <summary>
        /// The instance is created lazily with double-checked locking, so concurrent first access
        /// still yields a single instance.
        /// </summary>
        private static OzFeatureBlueTooth _instance;
        private static readonly object _sync = new object();

        /// <summary>
        /// The instance of this feature. 
        /// Singleton object.
        /// </summary>
        public static OzFeatureBlueTooth Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                lock (_sync)
                {
                    if (_instance != null)
                    {
                        return _instance;
                    }

                    _instance = new OzFeatureBlueTooth();
                    return _instance;
                }
            }
        }

        private OzFeatureBlueTooth()
        {
        }

        /// <summary>
        /// See base class for details
        /// </summary>
        protected override void DoInitialize()
        {
            // Discovery is created here, so DoStart and DoStop depend on initialization having run
            // first.
            Discovery = new OzBlueToothDiscovery();
        }

        /// <summary>
        /// See base class for details
        /// </summary>
        protected override void DoRegisterTypes()
        {
        }

        /// <summary>
        /// See base class for details
        /// </summary>
        protected override OzFeature[] DoGetDependencies()
        {
            // The background feature must run first, because DoStart uses its CPU sync thread.
            return new OzFeature[] { OzFeatureBackground.Instance };
        }

        /// <summary>
        /// See base class for details
        /// </summary>
        protected override void DoStart()
        {
            // Start runs as a synchronous job on the background thread, so the initial scan
            // completes before DoStart returns.
            OzFeatureBackground.Instance.BackgroundThreadCPUSync.RunJobSync("OzFeatureBlueTooth/Start", new Action(Discovery.Start));
        }

        private void startInThread()
        {
            Discovery.Start();
        }

        /// <summary>
        /// See base class for details
        /// </summary>
        protected override void DoStop()
        {
            // Stop runs on the calling thread rather than through the background job.
            Discovery.Stop();
        }
    }
}
