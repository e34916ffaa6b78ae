/*
 * Wraps a USB discovery object as a feature that depends on the background feature. Initialization
 * creates the discovery object. Start hands Discovery.Start to the background feature's CPU sync
 * thread as a named synchronous job, while stop calls Discovery.Stop directly. The constructor is
 * private, so the lazily created singleton is the only instance.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("USB")]
    public class OzFeatureUSB : OzFeature
    {
        public OzUSBDiscovery Discovery;

        private static OzFeatureUSB _instance;

        private static readonly object _sync = new object();

        protected override void DoInitialize()
        {
            Discovery = new OzUSBDiscovery();
        }

        protected override void DoRegisterTypes()
        {
        }

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[1] { OzFeatureBackground.Instance };
        }

        protected override void DoStart()
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUSync.RunJobSync("OzFeatureUSB/Start", Discovery.Start);
        }

        private void startInThread()
        {
            Discovery.Start();
        }

        protected override void DoStop()
        {
            Discovery.Stop();
        }

        public static OzFeatureUSB Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                // The unlocked check skips the lock once the instance exists, and the second check
                // inside the lock stops two racing threads from both creating one.
                lock (_sync)
                {
                    if (_instance != null)
                    {
                        return _instance;
                    }

                    _instance = new OzFeatureUSB();
                }

                return _instance;
            }
        }

        private OzFeatureUSB()
        {
        }
    }
}
