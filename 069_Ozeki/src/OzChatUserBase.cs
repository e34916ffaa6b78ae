using System.Runtime.Serialization;

namespace Ozeki {
    /// <summary>
    /// A chat user can participate in conversations and can be a friend of other users.
    /// </summary>
    [OzA_NiceTypeName("Chat user")]
    [OzA_Icon("User_TypeIcon.svg")]
    [DataContract(Name = "OzChatUserBase", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "A chat user can participate in conversations and can be a friend of other users.")]
    public class OzChatUserBase : OzManagedItem {
        

    }
}
