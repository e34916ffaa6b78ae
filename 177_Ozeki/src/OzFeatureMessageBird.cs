/*
 * Plugs MessageBird support into the feature system. Initialization adds the shared MessageBird
 * HTTP request filter to the web GUI server. Type registration makes OzC_MessageBird selectable as
 * an SMS client provider and as an SMS network connection. The feature depends on the SMS feature
 * and is reached through a single lazily created Instance.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("MessageBird")]
    public class OzFeatureMessageBird : OzFeature
    {
        /// <summary>
        /// Each client registers its listener as this prefix plus its connection name.
        /// OzC_MessageBird.CreatePrivateURL builds the same path.
        /// </summary>
        public const string ListenerPrefix = "/messagebird/";

        protected override void DoInitialize()
        {
            OzWebserverGui.Instance.AddFilter(OzHttpRequestFilter_MessageBird.Instance);
        }

        protected override void DoRegisterTypes()
        {
            OzTypeSelector_Reg<OzC_SMSClientProvider>.RegisterType(typeof(OzC_MessageBird));
            OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_MessageBird));
        }

        #region Features, Singleton and Dependencies

        private static readonly object _sync = new object();

        private static OzFeatureMessageBird _instance;
        /// <summary>
        /// Double-checked lock: the unlocked read serves the common case, and the second check
        /// under _sync stops two racing callers from each creating an instance.
        /// </summary>
        public static OzFeatureMessageBird Instance
        {
            get
            {
                // double check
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
                    _instance = new OzFeatureMessageBird();
                    return _instance;
                }
            }
        }
        private OzFeatureMessageBird() {}

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[]
            {
                OzFeatureSMS.Instance
            };
        }
        #endregion
    }
}
