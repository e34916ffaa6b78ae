/*
 * Page whose only content is the chat bot manager's admin view, built from an entity description
 * created for the OzC_ChatBot type.
 */
namespace Ozeki
{
    public class Page_Chatbots : OzGPC_Page
    {
		public Page_Chatbots()
		{
            OzGPC gpc = createChatBotManagerGPC();
            Add(gpc);
        }


        private OzGPC createChatBotManagerGPC()
        {
            OzEntityDescription desc = OzEntityDescription.Create(typeof(OzC_ChatBot));
            return OzChatBotManager.Instance .Admin(desc);
        }
    }
}
