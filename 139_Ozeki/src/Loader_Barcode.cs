/*
 * Loader with empty type and feature steps; its app step puts the Terminal app in the start menu's
 * Devices subfolder instead of on the desktop, and installs it if missing.
 */
namespace Ozeki
{
    public class Loader_Barcode : OzLoader
    {

        public override void CreateTypes(object context)
        {

        }

        public override void CreateFeatures(object context)
        {

        }

        public override void CreateApps(object context)
        {
            OzAppTerminal.Instance.CanInstallOnDesktop = false;
            OzAppTerminal.Instance.CanInstallInStartMenu = true;
            OzAppTerminal.Instance.StartmenuSubfolder = "Devices";

            OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppTerminal.Instance);
        }
    }
}
