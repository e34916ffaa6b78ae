/*
 * Adds the GGUF AI feature singleton to the feature manager during loading; the type and app steps
 * add nothing.
 */
namespace Ozeki
{
    public class Loader_AI_GGUF : OzLoader
    {
        public override void CreateTypes(object context) { }
        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureAIGGUF.Instance);
        }

        public override void CreateApps(object context) { }
    }
}
