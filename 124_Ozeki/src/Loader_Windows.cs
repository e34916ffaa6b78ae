/*
 * Installs the Windows implementations of platform services through their TakeOver calls when
 * types are created, registers the Windows platform extension as a feature when features are
 * created, and adds no apps.
 */
namespace Ozeki
{
    public class Loader_Windows : OzLoader
    {
        public override void CreateTypes(object context)
        {
            OzHttpSSLBindingManagerFactory_Windows.TakeOver();
            OzCertProvider_Windows.TakeOver();
            OzRandomProvider_DotNet.TakeOver();
            OzRegistryHandler_Windows.TakeOver();
            OzMyComputer_Windows.TakeOver();
            OzIpRouteHandler_Windows.TakeOver();
            OzFeatureUpdater_Handler_Windows.TakeOver();
            OzWindowsScreenHelper.TakeOver();
            OzDiskDriveMonitorWindows.TakeOver();
        }

        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.AddFeatures(new OzFeature[] { OzFeaturePlatformExtWindows.Instance });
        }

        public override void CreateApps(object context)
        {
        }
    }
}
