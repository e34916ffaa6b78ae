/*
 * Registers the chat server type and makes the P2P server instance the server-to-server service
 * provider. It then adds the three preconfigured P2P server features to the feature manager; no
 * apps are created.
 */
namespace Ozeki
{
    public class Loader_P2P_Server : OzLoader
    {
        public override void CreateTypes(object context)
        {
            OzTypeSelector_Reg<OzSrv>.RegisterType(typeof (OzSrvChat));
            OzFeatureP2P.S2S_ServiceProvider = OzFeatureP2PServer.Instance;
        }

        public override void CreateFeatures(object context)
        {
            //create preconfigured features:
            OzFeatureManager.Instance.Add(OzFeatureP2PServer.Instance);
            OzFeatureManager.Instance.Add(OzFeatureP2PFileExchangeServer.Instance);
            OzFeatureManager.Instance.Add(OzFeatureConversationSynchronizerServer.Instance);
        }

        public override void CreateApps(object context)
        {
        }
    }
}
