/*
 * Feature that registers OzC_GoogleMap as a selectable OzC_SensorBrowser type, declares the
 * communication feature as a dependency, and exposes a lazily created singleton.
 */
using System.Web;
using Ozeki.Media;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using Ozeki.Common;

namespace Ozeki
{
    [OzA_NiceTypeName("Google Maps")]
    public class OzFeatureGoogleMap : OzFeature
    {      
        private static readonly object _sync = new object();
        private static OzFeatureGoogleMap _instance;
        protected override void DoRegisterTypes()
        {    
            OzTypeSelector_Reg<OzC_SensorBrowser>.RegisterType(typeof(OzC_GoogleMap)); 
        }

        public static OzFeatureGoogleMap Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    // Re-checked under the lock so concurrent first callers share one instance.
                    if (_instance != null)
                        return _instance;

                    _instance = new OzFeatureGoogleMap();
                    return _instance;
                }
            }
        }

        private OzFeatureGoogleMap()
        {
        }

        /// <summary>
        /// Returns the communication feature so that it is set up as this feature's dependency.
        /// </summary>
        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { OzFeatureCommunication.Instance };
        }
    }
}
