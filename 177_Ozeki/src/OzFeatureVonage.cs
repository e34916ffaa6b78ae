/*
 * Vonage feature module, exposed as a lazily created singleton. It depends on the SMS feature. On
 * initialization it adds the Vonage HTTP request filter to the web server GUI. It registers the
 * Vonage client type both as an SMS client provider and as an SMS network connection.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Vonage")]
    public class OzFeatureVonage : OzFeature
    {
        public const string ListenerPrefix = "/vonage/";

        private static OzFeatureVonage _instance;
        private static readonly object _sync = new object();

        protected override void DoInitialize()
        {
            OzWebserverGui.Instance.AddFilter(OzHttpRequestFilter_Vonage.Instance);
        }

        protected override void DoRegisterTypes()
        {
            OzTypeSelector_Reg<OzC_SMSClientProvider>.RegisterType(typeof(OzC_VonageClient));
            OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_VonageClient));
        }

        public static OzFeatureVonage Instance
        {
            get
            {
                // Double-checked locking. The first test avoids the lock once the instance exists.
                // The second test stops two threads that both saw null from creating two
                // instances.
                if (_instance != null) return _instance;
                lock (_sync)
                {
                    if (_instance != null) return _instance;

                    _instance = new OzFeatureVonage();
                    return _instance;
                }
            }
        }

        private OzFeatureVonage()
        {
        }

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { OzFeatureSMS.Instance };
        }
    }
}
