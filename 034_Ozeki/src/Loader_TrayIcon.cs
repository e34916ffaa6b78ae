/*
 * Registers the tray icon feature singleton with the feature manager and adds no types or apps of
 * its own.
 */
using Ozeki.Libs.Oml.App;

namespace Ozeki
{
    public class Loader_TrayIcon : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }

        public override void CreateApps(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureTrayIcon.Instance);
        }
    }
}
