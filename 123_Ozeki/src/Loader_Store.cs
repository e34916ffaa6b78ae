/*
 * Makes the app store installable on the desktop and in the start menu during app creation, then
 * hands it to InstallIfNotInstalled; the type and feature steps do nothing.
 */
using Ozeki.Common;
using Ozeki.Orih;


namespace Ozeki
{
    public class Loader_Store : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
        }

        public override void CreateApps(object context)
        {
            OzAppStore.Instance.CanInstallOnDesktop = true;
            OzAppStore.Instance.CanInstallInStartMenu = true;
            OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppStore.Instance);
        }
    }
}
