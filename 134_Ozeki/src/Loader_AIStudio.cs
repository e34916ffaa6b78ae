namespace Ozeki
{
    public class Loader_AIStudio : OzLoader
    {
        public override void CreateFeatures(object context)
        {
            
        }

        public override void CreateApps(object context)
        {
            // The shortcut flags are set before installing, so the install uses them. A repeat
            // call does not install twice.
            FenreRaAIStudio.Instance.CanInstallOnDesktop = true;
            FenreRaAIStudio.Instance.CanInstallInStartMenu = true;
            FenreRaAIStudio.Instance.StartmenuSubfolder = "Ozeki";
            FenreRaMan_Installed.Instance.InstallIfNotInstalled(FenreRaAIStudio.Instance);
        }

        public override void CreateTypes(object context)
        {
        }
    }
}
