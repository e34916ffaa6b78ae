/*
 * Registers the Lego USB feature singleton with the feature manager when features are created; the
 * type and app steps add nothing.
 */
namespace Ozeki
{
    public class Loader_HW_LegoUSB : OzLoader
    {
        public override void CreateTypes(object context)
        {
            // Nothing to do.
        }
        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureLegoUSB.Instance);
        }
        public override void CreateApps(object context)
        {
            // Nothing to do.
        }
    }
}
