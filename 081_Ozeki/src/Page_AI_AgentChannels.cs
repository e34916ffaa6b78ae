/*
 * Admin page for AI agent channels: when indexed, it asks the chatbot manager singleton for a
 * grid-with-form admin component built from the OzC_AIAgentChannel entity description and adds it.
 */
namespace Ozeki
{
    public class Page_AI_AgentChannels : OzGPC_Page
    {
        public Page_AI_AgentChannels()
        {

        }

        protected override void IndexOnce(OzHttpRequestParams r)
        {
            var chatbotManager = createAgentManagerGPC();

            Add(chatbotManager);
        }

        private OzGPC createAgentManagerGPC()
        {
            var ed = OzEntityDescription.Create(typeof(OzC_AIAgentChannel));

            OzAdminType type = OzAdminType.GridWithForm;

            return OzChatBotManager.Instance.Admin(
                    ed,
                    type);
        }

    }
}
