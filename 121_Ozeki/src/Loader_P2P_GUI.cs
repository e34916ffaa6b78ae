/*
 * Registers the chat window as a chat power type and attaches it to every user by default. Plugs
 * file messages and the file upload clip into the chat client's providers, and adds the P2P GUI
 * feature. No apps are created.
 */
namespace Ozeki
{
    public class Loader_P2P_GUI : OzLoader
    {
        public override void CreateTypes(object context)
        {
            OzTypeSelector_Reg<OzPowerChatBase>.RegisterType(typeof(OzPowerChat_Window));
            // A user (a chat service too) created from now on gets the "Chat" tab, as it gets
            // the conversation host the window depends on (Loader_P2P.CreatePowersForUser).
            OzPowerHost.PowerRegistrationForType(typeof(OzUser), typeof(OzPowerChat_Window), OzPowerRegistrationMode.Default);

            // File messages in a conversation are rendered through this provider.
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
