/*
 * Registers the tray icon feature during loading. It creates no types or apps and only adds the
 * OzFeatureTrayIcon singleton to the feature manager.
 */
namespace Ozeki
{
    public class Loader_TrayIcon : OzLoader
    {
        #region Methods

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

        #endregion
    }
}
