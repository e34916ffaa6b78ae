/*
 * Registers the chat gateway app while loading: type and feature creation do nothing, while app
 * creation sets its desktop and start-menu install options and then installs it if it is not
 * installed yet.
 */
namespace Ozeki
{
    public class Loader_ChatGateway : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
        }

        public override void CreateApps(object context)
        {
            OzAppChatGw.Instance.CanInstallOnDesktop = true;
            OzAppChatGw.Instance.CanInstallInStartMenu = true;
            OzAppChatGw.Instance.StartmenuSubfolder = "Messaging";
            OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppChatGw.Instance);
        }
    }
}
