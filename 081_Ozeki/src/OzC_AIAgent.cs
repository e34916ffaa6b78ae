using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// An AI agent: a connection through which the AI chat bots reach people or systems (a chat
    /// account, a phone, a speaker ...). The kinds are registered under
    /// OzTypeSelector_Reg&lt;OzC_AIAgent&gt;.
    /// </summary>
    [OzA_NiceTypeName("AI agent", Plural = "AI agents")]
    [OzA_Icon("OzIcon_business_and_people/008-connection.svg")]
    [OzA_Description("An AI agent connects the AI chat bots to people and systems.")]
    [OzA_TypeDescription(BaseType = true)]
    [DataContract(Name = "OzC_AIAgent", Namespace = "Ozeki")]
    public class OzC_AIAgent : OzC, IOzSMSNetConnection
    {
    }

    /// <summary>
    /// A channel of an AI agent (one line of communication it serves).
    /// </summary>
    [OzA_NiceTypeName("AI agent channel", Plural = "AI agent channels")]
    [OzA_Icon("OzIcon_business_and_people/008-connection.svg")]
    [OzA_Description("A channel of an AI agent.")]
    [OzA_TypeDescription(BaseType = true)]
    [DataContract(Name = "OzC_AIAgentChannel", Namespace = "Ozeki")]
    public class OzC_AIAgentChannel : OzC
    {
    }
}
