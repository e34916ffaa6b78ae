/*
 * Plugs Lego support into the application. Initialisation creates the brick Wi-Fi discovery and
 * installs the .NET serial factory. Type registration adds OzC_LegoConn as a sensor type. The
 * feature depends on communication, serial ports and background, and it starts and stops discovery
 * with the feature.
 */
using Ozeki.Common;
using Ozeki.Ext.HW;
using Ozeki.Ext.HW.SerialPorts;

namespace Ozeki
{
    [OzA_NiceTypeName("Lego")]
    public class OzFeatureLego : OzFeature
    {
        /// <summary>
        /// Created in DoInitialize, so DoStart and DoStop need initialisation to have run first.
        /// </summary>
        private OzBrickWifiDiscovery BrickWifiDiscovery;

        protected override void DoInitialize()
        {
            BrickWifiDiscovery = new OzBrickWifiDiscovery();
            OzLegoSerialFactory.SetInstance(new OzLegoSerialFactory_DotNet());
        }

        protected override void DoRegisterTypes()
        {
            OzTypeSelector_Reg<OzC_Sensor>.RegisterType(typeof(OzC_LegoConn));
        }

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[]
            {
                OzFeatureCommunication.Instance,
                OzFeatureSerialPorts.Instance,
                OzFeatureBackground.Instance
            };
        }

        protected override void DoStart()
        {
            BrickWifiDiscovery.Start();
        }

        protected override void DoStop()
        {
            BrickWifiDiscovery.Stop();
        }

        #region Singleton

        private static readonly object _sync = new object();

        private static OzFeatureLego _instance;

        /// <summary>
        /// Double-checked locking: the unlocked check is the fast path, and the check inside the
        /// lock stops two threads from both creating an instance.
        /// </summary>
        public static OzFeatureLego Instance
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

                    _instance = new OzFeatureLego();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Private constructor, so Instance is the only way to obtain the feature.
        /// </summary>
        private OzFeatureLego()
        {
        }

        #endregion
    }
}
