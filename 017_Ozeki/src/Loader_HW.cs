/*
 * Loader hook that registers the serial-devices feature with the feature manager and creates no
 * types or apps.
 */
namespace Ozeki
{
    using Ozeki;

    public class Loader_HW : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureSerialDevices.Instance);
        }

        public override void CreateApps(object context)
        {
        }
    }
}
