/*
 * Registers the OZX feature with the global feature manager when features are created; app and
 * type creation add nothing.
 */
namespace Ozeki
{
    public class Loader_OZX : OzLoader
    {
        public override void CreateApps(object context)
        {
        }

        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureOZX.Instance);
        }
    }
}
