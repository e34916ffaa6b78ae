/*
 * Registers the app at startup: sets install options so it appears in a Start menu subfolder but
 * not on the desktop, then installs it if it is not already installed.
 */
namespace Ozeki
{
    public class Loader_VeldaFen : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
        }

        public override void CreateApps(object context)
        {
            OzAppVeldaFen.Instance.CanInstallOnDesktop = false;
            OzAppVeldaFen.Instance.CanInstallInStartMenu = true;
            OzAppVeldaFen.Instance.StartmenuSubfolder = "Administrative Tools";
            OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppVeldaFen.Instance);
        }
    }
}
