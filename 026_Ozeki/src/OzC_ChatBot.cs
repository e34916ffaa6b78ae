using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A chat bot: an application connection that is always online and answers the messages
    /// routed to it. The kinds of bots are registered under OzTypeSelector_Reg&lt;OzC_ChatBot&gt;.
    /// </summary>
    [OzA_NiceTypeName("Chat bot", Plural = "Chat bots")]
    [OzA_Icon("OzIcon_social_media/038-chat.svg")]
    [OzA_Description("A chat bot answers the messages sent to it.")]
    [OzA_TypeDescription(BaseType = true)]
    [DataContract(Name = "OzC_ChatBot", Namespace = "Ozeki")]
    public class OzC_ChatBot : OzC, IOzSMSApplication
    {
        protected override OzConnectionState InitConnectionState()
        {
            return OzConnectionState.Connected;
        }
    }
}
