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
            ((OzApp)OzAppChatGw.Instance).CanInstallOnDesktop = true;
            ((OzApp)OzAppChatGw.Instance).CanInstallInStartMenu = true;
            ((OzApp)OzAppChatGw.Instance).StartmenuSubfolder = "Messaging";
            // Flags are set before installing so the installed entry is created with desktop and
            // Start menu placement under the "Messaging" subfolder; the install step does nothing
            // if the app is already installed.
            OzAppMan_Installed.Instance.InstallIfNotInstalled((OzApp)OzAppChatGw.Instance);
        }
    }
}
