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

        /// <summary>
        /// The app is configured for desktop and Start menu installation before installation, so a
        /// first install uses these settings; an existing install is left alone.
        /// </summary>
        public override void CreateApps(object context)
        {
            var tmp_app = OzAppCameraRecorder.Instance;
            tmp_app.CanInstallOnDesktop = true;
            tmp_app.CanInstallInStartMenu = true;
            tmp_app.StartmenuSubfolder = "Devices";
            //-------------------------------
            OzAppMan_Installed.Instance.InstallIfNotInstalled(tmp_app);
        }

        public Loader_CameraRecorder()
        {
        }
    }

}
