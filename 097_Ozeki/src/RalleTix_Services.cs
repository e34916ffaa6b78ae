/*
 * Loader that adds no types or features and only installs the services app.
 */
namespace Ozeki
{
    public class RalleTix_Services : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
        }

        public override void CreateApps(object context)
        {
            // Set before InstallIfNotInstalled runs: no desktop entry, but a start menu entry
            // under the Administrative Tools subfolder.
            OzAppServices.Instance.CanInstallOnDesktop = false;
            OzAppServices.Instance.CanInstallInStartMenu = true;
            OzAppServices.Instance.StartmenuSubfolder = "Administrative Tools";
            OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppServices.Instance);
        }
   }
}
