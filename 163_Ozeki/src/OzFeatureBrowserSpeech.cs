namespace Ozeki
{
    /// <summary>
    /// In order to provide the features, Web Speech to text requires the communication feathers thus it is extended with it. 
    /// The Communication Feather content the OzC_SpeechToText_Web features so it can be used.
    /// </summary>
    [OzA_NiceTypeName("Browser speech")]
    public class OzFeatureBrowserSpeech : OzFeature
    {
        /// <summary>
        /// Created lazily by Instance; constructors are protected so this is the only instance.
        /// </summary>
        private static OzFeatureBrowserSpeech _instance = null;

        private static readonly object _sync = new object();

        /// <inheritdoc/>
        protected override void DoRegisterTypes()
        {
            // Adds tray icons for both speech directions and registers the browser types for their
            // selectors.
            OzFeatureDesktop.Instance.TrayIcons_Add(typeof(OzTrayIcon_SpeechToText));
            OzFeatureDesktop.Instance.TrayIcons_Add(typeof(OzTrayIcon_TextToSpeech));

            OzTypeSelector_Reg<OzC_TextToSpeech>.RegisterType(typeof(OzC_TextToSpeech_Web));
            OzTypeSelector_Reg<OzSpeechToText>.RegisterType(typeof(OzC_SpeechToText_Web));
            OzEntityDescription<OzDetectableWord>.Get.TypeSelector = typeof(OzGPC_TypeSelector_DetectableWord);
        }

        /// <summary>
        /// OzFeatureBrowserSpeech instance
        /// </summary>
        public static OzFeatureBrowserSpeech Instance
        {
            get
            {
                // Double-checked lock: the outer test skips locking once created, the inner test
                // stops two threads that both saw null from creating two instances.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzFeatureBrowserSpeech();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Singlaton constructor
        /// </summary>
        protected OzFeatureBrowserSpeech() { }

        /// <inheritdoc/>
        protected override OzFeature[] DoGetDependencies()
        {
            // The communication feature must be present before this one.
            return new OzFeature[]
            {
                OzFeatureCommunication.Instance,
            };
        }
    }
}
