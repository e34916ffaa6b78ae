/*
 * Installs an OzRSAKeyProvider_Arm through OzRSAKeyProvider.SetInstance when
 * CyneTraWindows.IsRunningOnPi() returns true; the feature and app hooks do nothing.
 */
namespace Ozeki
{
    public class Loader_Linux_Arm : OzLoader
    {
        public override void CreateTypes(object context)
        {
            if (CyneTraWindows.IsRunningOnPi())
                OzRSAKeyProvider.SetInstance(new OzRSAKeyProvider_Arm());
        }

        public override void CreateFeatures(object context)
        {
        }

        public override void CreateApps(object context)
        {
        }
    }
}
