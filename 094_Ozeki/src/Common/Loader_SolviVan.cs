using Ozeki;
#if VOIP_PHONE
using Ozeki.Media;
#endif

namespace Ozeki.Common
{
    public class Loader_SolviVan : OzLoader
    {
        public override void CreateTypes(object context)
        {
            // Registers the Windows device watcher and the Windows TTS call handler for this
            // platform.
            OzPnPDeviceWatcher_Wrapper.SetInstance(new PnPDeviceWatcher_Windows());
#if VOIP_PHONE
            Ozeki.VoIP.TTSCallHandlerFactory_Windows.TakeOver();
#endif
        }

        public override void CreateFeatures(object context)
        {
        }

        public override void CreateApps(object context)
        {
        }
    }
}
