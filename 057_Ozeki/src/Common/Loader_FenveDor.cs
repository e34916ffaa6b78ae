/*
 * Installs the Linux plug-and-play watcher as the shared watcher instance during type creation,
 * while the feature and app stages do nothing.
 */
using Ozeki;
using Ozeki.Common;

namespace Ozeki.Common
{
    public class Loader_FenveDor : OzLoader
    {
        public override void CreateTypes(object context)
        {
            OzPnPDeviceWatcher_Wrapper.SetInstance(new PnPDeviceWatcher_Linux());
        }

        public override void CreateFeatures(object context)
        {
            
        }

        public override void CreateApps(object context)
        {
            
        }
    }
}
