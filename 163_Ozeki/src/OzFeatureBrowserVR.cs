/*
 * Registers the Browser VR feature as a lazily created singleton. When its types are registered,
 * it adds the VR sensor tray icon to the desktop feature and registers OzC_BrowserVR as a
 * selectable sensor-browser connection type. It declares the communication feature as its only
 * dependency.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Browser VR")]
    public class OzFeatureBrowserVR : OzFeature
    {
        private static OzFeatureBrowserVR _instance;

        /// <summary>
        /// Both registrations go to other features' registries, so this runs for its side effects
        /// only.
        /// </summary>
        protected override void DoRegisterTypes()
        {
            OzFeatureDesktop.Instance.TrayIcons_Add(typeof(OzTrayIcon_VRSensor));
            OzTypeSelector_Reg<OzC_SensorBrowser>.RegisterType(typeof(OzC_BrowserVR));
        }

        public static OzFeatureBrowserVR Instance
        {
            get
            {
                // The first check skips the lock once the instance exists; the second, under the
                // lock, stops two racing threads from each creating an instance.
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

                    _instance = new OzFeatureBrowserVR();
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Protected, so outside code reaches the feature only through Instance.
        /// </summary>
        protected OzFeatureBrowserVR()
        {
        }

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[]
            {
                OzFeatureCommunication.Instance,
            };
        }

        /// <summary>
        /// A static initializer, so the lock object exists before Instance can first be read.
        /// </summary>
        private static readonly object _sync = new object();
    }
}
