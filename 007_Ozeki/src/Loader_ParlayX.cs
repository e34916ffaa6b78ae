/*
 * Registers the ParlayX feature singleton with the feature manager while loading, and creates no
 * types or apps of its own.
 */
namespace Ozeki
{
    public class Loader_ParlayX : OzLoader
    {
        public override void CreateTypes(object context)
        {
            
        }

        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureParlayX.Instance);
        }

        public override void CreateApps(object context)
        {
            
        }
    }
}
