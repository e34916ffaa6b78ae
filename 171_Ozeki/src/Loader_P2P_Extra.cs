/*
 * Plugs the chat pieces into the loader's startup hooks. CreateTypes registers four chat types
 * under the OzC_ChatService type selector and registers OzMessageSystem_Form.DisplayFormMessage as
 * a provider with OzChatClient_Reg_MessageToGPC. CreateFeatures adds the guest chat feature, and
 * CreateApps adds nothing.
 */
using Ozeki.P2P;
using Ozeki.Base;

namespace Ozeki
{
    public class Loader_P2P_Extra : OzLoader
    {
        public override void CreateTypes(object context)
        {
            OzTypeSelector_Reg<OzC_ChatService>.RegisterType(typeof(OzChatGroup));
            OzTypeSelector_Reg<OzC_ChatService>.RegisterType(typeof(OzChatMaster));
            OzTypeSelector_Reg<OzC_ChatService>.RegisterType(typeof(OzChatForms));
            OzTypeSelector_Reg<OzC_ChatService>.RegisterType(typeof(OzChatEcho));

            OzChatClient_Reg_MessageToGPC.Instance.RegisterProvider(OzMessageSystem_Form.DisplayFormMessage);
        }
        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureChatGuest.Instance);
        }
        public override void CreateApps(object context)
        {
        }
    }
}
