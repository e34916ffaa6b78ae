/*
 * Owns the Lego brick USB discovery, which is created on initialize and started and stopped with
 * the feature. It depends on the Lego and USB features, and the discovery subscribes to the USB
 * feature's device-change events.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("LegoUSB")]
    public class OzFeatureLegoUSB : OzFeature
    {
        private OzBrickUSBDiscovery legoBrickUSBDiscovery = null;

        private static OzFeatureLegoUSB _instance = null;
        private static readonly object _sync = new object();

        protected override void DoInitialize()
        {
            legoBrickUSBDiscovery = new OzBrickUSBDiscovery();
        }

        protected override void DoRegisterTypes()
        {
        }
        
        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { OzFeatureLego.Instance, OzFeatureUSB.Instance };
        }

        protected override void DoStart()
        {
            legoBrickUSBDiscovery.Start();
        }
        
        protected override void DoStop()
        {
            legoBrickUSBDiscovery.Stop();
        }

        /// <summary>
        /// Double-checked locking: the unlocked check skips the lock once the instance exists, and
        /// the check inside the lock keeps two threads from each building one.
        /// </summary>
        public static OzFeatureLegoUSB Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;
                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;                    
                    _instance = new OzFeatureLegoUSB();
                }
                return _instance;
            }
        }

        private OzFeatureLegoUSB() { }
    }
}
