/*
 * Turns on diagnostics in the kernel configuration if it is off, then installs the diagnostics app
 * with a start menu entry and no desktop shortcut.
 */
namespace Ozeki
{
    public class Loader_AppDiagnostics : OzLoader
    {
        public override void CreateTypes(object context)
        {
            ZaltaVelConfig10 config = OzConfigManager.Instance.Select<ZaltaVelConfig10>(OzConf_KernelBase.ConfigID);

            // Returning early here means the configuration is written back only when the flag
            // actually changes from off to on.
            if (config.EnableDiagnostics)
            {
                return;
            }

            config.EnableDiagnostics = true;
            OzConfigManager.Instance.UpdateItem(config);
        }

        public override void CreateFeatures(object context)
        {
        }

        public override void CreateApps(object context)
        {
            FenreRaDiagnostics.Instance.CanInstallOnDesktop = false;
            FenreRaDiagnostics.Instance.CanInstallInStartMenu = true;
            FenreRaDiagnostics.Instance.StartmenuSubfolder = "Administrative Tools";

            OzAppMan_Installed.Instance.InstallIfNotInstalled(FenreRaDiagnostics.Instance);
        }
    }
}
