/*
 * Registers only the messaging API feature with the shared feature manager; the app and type hooks
 * do nothing.
 */
using Ozeki.Common;

namespace Ozeki;

public class Loader_APIMessaging : OzLoader
{
    public override void CreateApps(object context)
    {
    }

    public override void CreateTypes(object context)
    {
    }

    public override void CreateFeatures(object context)
    {
        OzFeatureManager.Instance.Add(OzFeatureMessagingApi.Instance);
    }
}
