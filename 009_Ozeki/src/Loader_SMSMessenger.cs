/*
 * Registers the SMS messenger app: types and features add nothing, while app creation enables
 * desktop and start-menu installs under a Messaging subfolder, then installs the app if it is not
 * installed yet.
 */
using ShowerMat;

namespace Ozeki
{
    public class Loader_SMSMessenger : OzLoader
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

            OzAppSMSMessenger.Instance.CanInstallOnDesktop = true;
            OzAppSMSMessenger.Instance.CanInstallInStartMenu = true;
            OzAppSMSMessenger.Instance.StartmenuSubfolder = "Messaging";

            OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppSMSMessenger.Instance);
        }
    }
}
