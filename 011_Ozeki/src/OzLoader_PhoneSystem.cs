/*
 * Hooks the phone system into startup: it adds the feature to the feature manager, and marks the
 * PBX app for the desktop under a VoIP start menu subfolder before installing it if not yet
 * installed.
 */
using Ozeki;

namespace Ozeki
{
    public class OzLoader_PhoneSystem : OzLoader
    {
        public override void CreateTypes(object context)
        {

        }

        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeaturePhoneSystem.Instance);
        }

        public override void CreateApps(object context)
        {
            OzAppPbx.Instance.CanInstallOnDesktop = true;
            OzAppPbx.Instance.StartmenuSubfolder = "VoIP";
            OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppPbx.Instance);
        }

        public OzLoader_PhoneSystem()
        {

        }
    }
}
