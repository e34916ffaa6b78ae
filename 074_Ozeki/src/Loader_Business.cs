/*
 * Loader that registers the business feature singleton with the feature manager during the feature
 * phase; its type and app phases do nothing.
 */
namespace Ozeki
{
    public class Loader_BusinessEngine : OzLoader
    {
        public override void CreateTypes(object context) 
        {
        }

        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureBusiness.Instance);
        }

        public override void CreateApps(object context)
        {
        }    
    }
}
