using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The AI chat bot: it answers each sender with the selected model and remembers the chat
    /// with that sender, so follow-up questions are answered in context.
    /// </summary>
    [OzA_NiceTypeName("AI Chat", ShortName = "AI Chat")]
    [OzA_Icon(Icon)]
    [OzA_Description("This AI bot creates its replies with an AI model, keeping the chat history of the conversation with each user.", DescriptionTitle = "Chat bots", Order = 1)]
    [DataContract(Name = "OzC_ChatBotAI_Chat", Namespace = "Ozeki")]
    public class OzC_ChatBotAI_Chat : OzC_ChatBotAI
    {
        public const string Icon = "OzIcon_social_media/038-chat.svg";
    }
}
