/*
 * Loader hooks for the cluster: registers its feature and installs its app with desktop and Start
 * menu shortcuts, adding no types.
 */
using Ozeki;
namespace Ozeki
{
    public class RalleTix_Cluster : OzLoader
    {
        public override void CreateTypes(object context) { }
        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureCluster.Instance);
        }
        public override void CreateApps(object context)
        {
            var a = OzAppCluster.Instance;
            a.CanInstallOnDesktop = true;
            a.CanInstallInStartMenu = true;
            a.StartmenuSubfolder = "Administrative Tools";
            // Installs only when the app is not already installed, so loading again does not
            // install it twice.
            OzAppMan_Installed.Instance.InstallIfNotInstalled(a);
        }
    }
}
