
namespace Ozeki;

/// <summary>
/// On its first index, the page adds the chat bot manager's grid-with-form admin view for the
/// OzC_AIAgent entity description.
/// </summary>
public class Page_AI_Agents : OzGPC_Page
{
	public Page_AI_Agents()
	{
	}

	protected override void IndexOnce(OzHttpRequestParams r)
	{
		var agentsGpc = createAgentManagerGPC();
		Add(agentsGpc);
	}

	private OzGPC createAgentManagerGPC()
	{
		var descr = OzEntityDescription.Create(typeof(OzC_AIAgent));
		return OzChatBotManager.Instance.Admin(descr, OzAdminType.GridWithForm);
	}
}
