using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// An AI chat bot that the users reach as a chat account of its own: it answers the messages
    /// routed to it with the AI model chosen on its form.
    /// </summary>
    [DataContract(Name = "OzC_ChatBotAI_WithAccount", Namespace = "Ozeki")]
    public class OzC_ChatBotAI_WithAccount : OzC_ChatBotAI
    {
    }
}
