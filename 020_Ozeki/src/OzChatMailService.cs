/*
 * Declares the e-mail chat service as a managed item with no members of its own, plus a type
 * selector bound to it. The e-mail chat feature registers the concrete mail clients against that
 * selector.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("E-mail chat")]
    [OzA_Icon("OzIcon_social_media/012-mail.svg")]
    [OzA_Description("Chat with your e-mail contacts as if they were chat contacts. Add e-mail addresses to your friends list in the Ozeki Chat Client.", DescriptionTitle = "Network users", Order = 50)]
    [DataContract(Name = "OzChatMailService", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "A chat mail configuration allows you to chat with e-mail partners in the Ozeki Chat Client.")]
    public class OzChatMailService : OzManagedItem
    {

    }

    public class OzTypeSelector_ChatMailService : OzTypeSelector_Reg<OzChatMailService>
    {

    }
}
