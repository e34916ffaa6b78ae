/*
 * Registers ".cs" files to open through the robot developer app's home URL, and makes sure that
 * app is installed, allowed in the start menu and on the desktop under a Development subfolder.
 */
using Ozeki.OzieReActor.Ozie.HttpActor;
using Ozeki.Web.Ext.FenreRaStack;

namespace Ozeki
{
    public class Loader_RobotController : OzLoader
    {
        public override void CreateTypes(object context)
        {
            // The literal {File} token stays in the URL; nothing here fills it in.
            string URL = OzAppRobotDeveloper.Instance.HomeURL + "&File={File}";
            OzFileExtension_Manager.Instance.Add(new OzFileExtensionEntry(".cs", "C# source file", "file_icon.svg", URL));
        }

        public override void CreateFeatures(object context)
        {
        }

        public override void CreateApps(object context)
        {
            OzAppRobotDeveloper.Instance.CanInstallInStartMenu = true;
            OzAppRobotDeveloper.Instance.CanInstallOnDesktop = true;
            OzAppRobotDeveloper.Instance.StartmenuSubfolder = "Development";
            // The install flags are set just above, before this call runs.
            OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppRobotDeveloper.Instance);
        }
    }
}
