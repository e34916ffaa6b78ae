/*
 * Registers the Clickatell client as a feature. The private constructor and the Instance property
 * make this class a process-wide singleton, created on first use. DoRegisterTypes lists
 * OzC_ClickatellRestClient with both the SMS client provider and SMS net connection type
 * selectors, and DoGetDependencies names the SMS feature as the only prerequisite.
 */
using System.Security.Cryptography.X509Certificates;
using Ozeki.Common;
using Ozeki.Ext.Api.Http;

namespace Ozeki
{
    [OzA_NiceTypeName("Clickatell")]
    internal class OzFeatureClickatell : OzFeature
    {
        private static readonly object _sync = new object();
        private static OzFeatureClickatell _instance;


        private OzFeatureClickatell() { }


        protected override void DoRegisterTypes()
        {
            // Register provider types that can be configured for a Clickatell client.
            OzTypeSelector_Reg<OzC_SMSClientProvider>
                .RegisterType(typeof(OzC_ClickatellRestClient));
            OzTypeSelector_Reg<IOzSMSNetConnection>
                .RegisterType(typeof(OzC_ClickatellRestClient));
        }


        protected override OzFeature[] DoGetDependencies()
        {
            return new[]
            {
                OzFeatureSMS.Instance
            };
        }


        public static OzFeatureClickatell Instance
        {
            get
            {
                // A fast path without locking once the instance exists.
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    // Checked again under the lock, because another thread may have created the
                    // instance between the first check and acquiring the lock.
                    if (_instance != null)
                        return _instance;

                    return _instance = new OzFeatureClickatell();
                }
            }
        }
    }
}
