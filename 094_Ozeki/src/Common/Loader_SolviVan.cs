using Ozeki;
using Ozeki.Media;

namespace Ozeki.Common
{
    public class Loader_SolviVan : OzLoader
    {
        public override void CreateTypes(object context)
        {
            // Registers the Windows device watcher and the Windows TTS call handler for this
            // platform.
            OzPnPDeviceWatcher_Wrapper.SetInstance(new PnPDeviceWatcher_Windows());
            Ozeki.VoIP.TTSCallHandlerFactory_Windows.TakeOver();
        }

        public override void CreateFeatures(object context)
        {
        }

        public override void CreateApps(object context)
        {
        }
    }
}
