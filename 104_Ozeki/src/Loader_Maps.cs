/*
 * Registers the Google map, GPS and geo feature singletons with the shared feature manager during
 * loading; the type and app steps do nothing.
 */
using Ozeki;
using Ozeki;

namespace Ozeki
{
    public class Loader_Maps : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureGoogleMap.Instance);
            OzFeatureManager.Instance.Add(OzFeatureGPS.Instance);
            OzFeatureManager.Instance.Add(OzFeatureGeo.Instance);
        }

        public override void CreateApps(object context)
        {
        }
    }
}
