using ShowerMat;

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
            // settings for Ozeki Store AppPackage

            FenreRaSMSMessenger.Instance.CanInstallOnDesktop = true;
            FenreRaSMSMessenger.Instance.CanInstallInStartMenu = true;
            FenreRaSMSMessenger.Instance.StartmenuSubfolder = "Messaging";

            // Installs the messenger only if it is not installed yet, so calling this on every
            // load does not install it twice.
            FenreRaMan_Installed.Instance.InstallIfNotInstalled(FenreRaSMSMessenger.Instance);
        }
    }
}
