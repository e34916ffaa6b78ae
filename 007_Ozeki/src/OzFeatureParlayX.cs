/*
 * Provides the single ParlayX feature object and, when the framework asks, registers the
 * connection types that use ParlayX.
 */
using Ozeki.Src.MyFeatures;

namespace Ozeki
{
    [OzA_NiceTypeName("ParlayX")]
    public class OzFeatureParlayX : OzFeature
    {


        private static OzFeatureParlayX _instance = null;
        
        static readonly object _sync = new object();
        /// <summary>
        /// Adds the MTN driver to two type selectors, and adds OzC_SMSSunrise to the
        /// network-connection selector only.
        /// </summary>
        protected override void DoRegisterTypes()
        {
            OzTypeSelector_Reg<OzC_SMSClient>.RegisterType(typeof(OzC_DriverMtnCameroon));

            OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_DriverMtnCameroon));
            // The SMS Sunrise connection (001) talks ParlayX too.
            OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_SMSSunrise));
        }


        public static OzFeatureParlayX Instance
        {
            get
            {
                // The outer test skips the lock once the instance exists, and the inner test stops
                // two racing threads from each creating an instance.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzFeatureParlayX();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// The constructor is private, so Instance is the only way to get the feature.
        /// </summary>
        OzFeatureParlayX()
        {

        }

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { };
        }


    }
}
