/*
 * Loader for the ValmeNia feature: it registers the feature singleton with the feature manager and
 * creates no types or apps.
 */
namespace Ozeki 
{
    public class Loader_ValmeNia : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureValmeNia.Instance);
        }

        public override void CreateApps(object context)
        {
        }
    }
}
