/*
 * Registers the AI Studio app at startup: it sets the app's desktop and Start-menu flags and then
 * installs it if it is not yet installed.
 */
namespace Ozeki
{
    public class Loader_AIStudio : OzLoader
    {
        public override void CreateFeatures(object context)
        {
            
        }

        public override void CreateApps(object context)
        {
            OzAppAIStudio.Instance.CanInstallOnDesktop = true;
            OzAppAIStudio.Instance.CanInstallInStartMenu = true;
            OzAppAIStudio.Instance.StartmenuSubfolder = "Ozeki";
            // The flags are set first, so they are already on the instance when it is passed for
            // installation.
            OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppAIStudio.Instance);
        }

        public override void CreateTypes(object context)
        {
        }
    }
}
