/*
 * Plugs Nexmo into the application as a feature that depends on the SMS feature. Initializing adds
 * the Nexmo request filter singleton to the web GUI server, so callback requests can be routed to
 * clients. Type registration lists OzC_NexmoClient under two selectors. Instance is a lazily
 * created singleton.
 */
using Ozeki.Base;
using Ozeki.Ext.Api.Http;

namespace Ozeki
{
    [OzA_NiceTypeName("Nexmo")]
    public class OzFeatureNexmo : OzFeature
    {
        /// <summary>
        /// OzConf_C_Nexmo uses this prefix to build the sample public callback URL.
        /// </summary>
        public const string ListenerPrefix = "/nexmo/";

        private static readonly object _sync = new object();
        private static OzFeatureNexmo _instance;

        protected override void DoInitialize()
        {
            OzWebserverGui.Instance.AddFilter(OzHttpRequestFilter_Nexmo.Instance);
        }

        protected override void DoRegisterTypes()
        {
            OzTypeSelector_Reg<OzC_SMSClientProvider>.RegisterType(typeof(OzC_NexmoClient));
            OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_NexmoClient));
        }

        public static OzFeatureNexmo Instance
        {
            get
            {
                // Fast path without locking; the check repeated inside the lock ensures only one
                // instance is created.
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

                    _instance = new OzFeatureNexmo();
                    return _instance;
                }
            }
        }

        private OzFeatureNexmo()
        {
        }

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] {OzFeatureSMS.Instance};
        }
    }
}
