using Ozeki.Ext.PHP;

namespace Ozeki
{
    public class Loader_ChatServer : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {

        }

        public override void CreateApps(object context)
        {
            OzAppChatServer.Instance.CanInstallOnDesktop = true;
            // Desktop and Start menu flags and the subfolder are set before the install call, so
            // they are in place when the application is installed.
            OzAppChatServer.Instance.CanInstallInStartMenu = true;
            OzAppChatServer.Instance.StartmenuSubfolder = "Chat";

            // install application once (if not installed already)
            OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppChatServer.Instance);
        }
    }
}
