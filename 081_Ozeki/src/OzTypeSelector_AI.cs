namespace Ozeki
{
    /// <summary>
    /// The kinds of AI agents that can be installed in the AI app.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the type of the AI agent you wish to create.")]
    public class OzTypeSelector_AI_Agents : OzTypeSelector_Reg<OzC_AIAgent>
    {
    }

    /// <summary>
    /// The kinds of AI chat bots and applications that can be installed in the AI app.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the type of the AI chat bot you wish to create.")]
    public class OzTypeSelector_AI_Applications : OzTypeSelector_Reg<IOzAIApplication>
    {
    }
}
