/*
 * Loader that adds the single shared AI prompts feature instance to the feature manager during
 * feature creation; it creates no types or apps.
 */
using Ozeki.Common;

namespace Ozeki
{
    public class Loader_AI_Prompts : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureAIPrompts.Instance);
        }

        public override void CreateApps(object context)
        {
            // Nothing to do here.
        }
    }
}
