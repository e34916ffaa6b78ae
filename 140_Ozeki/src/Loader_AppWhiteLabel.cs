/*
 * Registers the white label app: it sets the app's desktop and start-menu install flags and
 * start-menu subfolder, then passes the app's singleton to the installed-app manager to install it
 * if it is not already installed.
 */
namespace Ozeki
{
    public class Loader_AppWhiteLabel : OzLoader
    {
        public override void CreateTypes( object context ) { }
        public override void CreateFeatures( object context ) { }
        public override void CreateApps( object context )
        {
            OzAppWhiteLabel.Instance.CanInstallOnDesktop = true;
            OzAppWhiteLabel.Instance.CanInstallInStartMenu = true;
            OzAppWhiteLabel.Instance.StartmenuSubfolder = "Administrative Tools";
            OzAppMan_Installed.Instance.InstallIfNotInstalled( OzAppWhiteLabel.Instance );
        }
    }
}
