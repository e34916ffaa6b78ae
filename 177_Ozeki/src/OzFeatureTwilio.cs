/*
 * Registers OzC_TwilioRestClient with two type selectors, keyed by IOzSMSNetConnection and
 * OzC_SMSClientProvider, and declares OzFeatureSMS as its dependency. The single instance is
 * created lazily with double-checked locking: the unlocked check returns quickly once it is set,
 * and the second check under _sync stops two racing threads from each constructing one.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Twilio")]
    class OzFeatureTwilio : OzFeature
    {
        private static readonly object _sync = new();
        private static OzFeatureTwilio _instance;

        protected override void DoRegisterTypes()
        {
            OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_TwilioRestClient));
            OzTypeSelector_Reg<OzC_SMSClientProvider>.RegisterType(typeof(OzC_TwilioRestClient));
        }

        protected override OzFeature[] DoGetDependencies()
        {
            return new[] { OzFeatureSMS.Instance };
        }

        public static OzFeatureTwilio Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzFeatureTwilio();
                    return _instance;
                }
            }
        }

        private OzFeatureTwilio()
        {
        }
    }
}
