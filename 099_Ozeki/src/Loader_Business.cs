/*
 * Registers the OzFeatureMyOzeki feature while loading; the type and app creation steps add
 * nothing here.
 */
using Ozeki;

namespace Ozeki
{
    public class Loader_Business : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureMyOzeki.Instance);
        }

        public override void CreateApps(object context)
        {
        }
    }
}
