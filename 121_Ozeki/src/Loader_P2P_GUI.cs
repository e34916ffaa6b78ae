namespace Ozeki
{
    public class Loader_P2P_GUI : OzLoader
    {
        public override void CreateTypes(object context)
        {
            OzTypeSelector_Reg<OzPowerChatBase>.RegisterType(typeof(OzPowerChat_Window));

            OzChatClient_Reg_MessageToGPC.Instance.RegisterProvider(OzChatClient_MessageToGPC_File.FileMessage);

            OzChatClient_Reg_InputProviders.Instance.RegisterProvider(OzChatClient_InputProvider_File.CreateFileUploadClip);
        }

        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add (OzFeatureP2PGUI.Instance);
        }

        public override void CreateApps(object context)
        {
        }
    }
}
