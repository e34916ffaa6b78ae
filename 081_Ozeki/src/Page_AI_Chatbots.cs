using OzGPCTools;

namespace Ozeki;

/// <summary>
/// On its first index, the page adds the chat bot manager's grid-with-form admin view built from
/// the OzC_ChatBot entity description.
/// </summary>
public class Page_AI_Chatbots : OzGPC_Page
{
	public Page_AI_Chatbots()
	{
	}

	protected override void IndexOnce(OzHttpRequestParams r)
	{
		var chatbotsGpc = createChatBotManagerGPC();
		Add(chatbotsGpc);
	}

	private OzGPC createChatBotManagerGPC()
	{
		var descr = OzEntityDescription.Create(typeof(OzC_ChatBot));
		return OzChatBotManager.Instance.Admin(descr, OzAdminType.GridWithForm);
	}
}
