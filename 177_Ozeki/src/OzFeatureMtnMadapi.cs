/*
 * Registers the MTN MADAPI client as a selectable SMS network connection type and SMS client
 * provider type. It declares a dependency on the SMS feature and exposes one lazily created
 * instance.
 */
using System;

namespace Ozeki
{
    [OzA_NiceTypeName("MTN MADAPI")]
    class OzFeatureMtnMadapi : OzFeature
    {
        protected override void DoRegisterTypes()
        {
            //////////////////////////////////////////////////////////////////
            // Register this a network connection type.
            OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_MtnMadapiRestClient));
            OzTypeSelector_Reg<OzC_SMSClientProvider>.RegisterType(typeof(OzC_MtnMadapiRestClient));
        }

        #region Features, Singleton and Dependencies

        /// <summary>
        /// The SMS feature is returned as this feature's only dependency.
        /// </summary>
        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[]
            {
                OzFeatureSMS.Instance
            };
        }

        private static readonly Object _sync = new object();

        private static OzFeatureMtnMadapi _instance;
        /// <summary>
        /// Same double-checked pattern: an unlocked read first, then a second check under _sync
        /// before constructing.
        /// </summary>
        public static OzFeatureMtnMadapi Instance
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
                    _instance = new OzFeatureMtnMadapi();
                    return _instance;
                }
            }
        }

        /// <summary>
        /// The constructor is private, so Instance is the only way to obtain this feature.
        /// </summary>
        private OzFeatureMtnMadapi() {}
        #endregion
    }
}
