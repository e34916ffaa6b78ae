/*
 * Startup hook for the server-to-server feature: CreateTypes binds both the transport and
 * link-availability slots to the shared link aggregator, then CreateFeatures registers the feature
 * singleton.
 */
using System;

namespace Ozeki
{
    public class Loader_P2P_S2S : OzLoader
    {
        public override void CreateTypes(Object context)
        {
            OzFeatureP2PS2S.S2S_Transport = OzLinkAggregator.Instance;
            OzFeatureP2PS2S.S2S_LinkAvailability = OzLinkAggregator.Instance;
        }

        public override void CreateFeatures(Object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureP2PS2S.Instance);

        }

        public override void CreateApps(Object context)
        {
        }
    }
}
