#region


#endregion

namespace Ozeki
{
    public class Loader_BulkMessenger : OzLoader
    {
        public override void CreateTypes(object context)
        {
            // A job's links (its Open button) name it by "id"; its manager, the app's only one, is
            // not named, or the job's details page finds no job.
            OzEntityDescription.Create(typeof(OzDialerJobManager<OzDialerJob>)).IDName = null;
        }

        public override void CreateFeatures(object context)
        {
            // The camera feature is registered here together with the messaging app.
#if CAMERA
            OzFeatureManager.Instance.Add(OzFeatureCamera.Instance);
#endif
        }

        public override void CreateApps(object context)
        {
            // The install options are set before InstallIfNotInstalled so that a first install
            // uses them; an app that is already installed is left as it is.
            FenreRaBulkMessenger.Instance.CanInstallOnDesktop = true;
            FenreRaBulkMessenger.Instance.CanInstallInStartMenu = true;
            FenreRaBulkMessenger.Instance.StartmenuSubfolder = "Messaging";
            OzAppMan_Installed.Instance.InstallIfNotInstalled(FenreRaBulkMessenger.Instance);
        }
    }
}
