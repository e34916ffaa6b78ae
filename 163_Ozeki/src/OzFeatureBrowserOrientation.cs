namespace Ozeki
{
    /// <summary>
    /// In order to provide the features, orientation sensor requires the communication feathers thus it is extended with it. 
    /// The Communication Feather content the <see cref="OzC_OrientationSensor_Web"/> features so it can be used.
    /// </summary>
    [OzA_NiceTypeName("Browser orientation")]
    public class OzFeatureBrowserOrientation : OzFeature
    {
        private static OzFeatureBrowserOrientation _instance = null;

        private static readonly object _sync = new object();

        /// <inheritdoc/>
        protected override void DoRegisterTypes()
        {
            // Adds the orientation tray icon and registers the browser orientation type as a
            // sensor.
            OzFeatureDesktop.Instance.TrayIcons_Add(typeof(OzTrayIcon_OrientationSensor));

            OzTypeSelector_Reg<OzC_SensorBrowser>.RegisterType(typeof(OzC_OrientationSensor_Web));
        }

        /// <summary>
        /// OzFeatureBrowserOrientation instance.
        /// </summary>
        public static OzFeatureBrowserOrientation Instance
        {
            get
            {
                // Double-checked lock so only one instance is created across threads.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzFeatureBrowserOrientation();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Singlaton constructor.
        /// </summary>
        protected OzFeatureBrowserOrientation() { }

        /// <inheritdoc/>
        protected override OzFeature[] DoGetDependencies()
        {
            // Depends on the communication feature.
            return new OzFeature[]
            {
                OzFeatureCommunication.Instance,
            };
        }
    }
}
