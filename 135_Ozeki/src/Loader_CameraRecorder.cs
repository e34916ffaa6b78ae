/*
 * Adds no types or features of its own; when apps are created it marks the shared camera recorder
 * app as installable on the desktop and in the Start menu's Devices subfolder, then installs it
 * only if it is not installed yet.
 */
namespace Ozeki
{
    //---------------------------------------

    public class Loader_CameraRecorder : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
        }

        public override void CreateApps(object context)
        {
            var app = OzAppCameraRecorder.Instance;
            app.CanInstallOnDesktop = true;
            app.CanInstallInStartMenu = true;
            app.StartmenuSubfolder = "Devices";
            //-------------------------------
            OzAppMan_Installed.Instance.InstallIfNotInstalled(app);
        }

        public Loader_CameraRecorder()
        {
        }
    }

}
