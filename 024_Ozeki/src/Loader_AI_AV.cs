/*
 * Registers the singleton AI AV feature with the feature manager in CreateFeatures; the type and
 * app hooks add nothing.
 */
using Ozeki.Ext.AI;

namespace Ozeki
{
    public class Loader_AI_AV : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureAIAV.Instance);
        }

        public override void CreateApps(object context)
        {
        }
    }
}
