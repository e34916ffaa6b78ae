using System.Runtime.Serialization;

namespace Ozeki {
    /// <summary>
    /// A chat service is an automated user who can perform various tasks in your chat network.
    /// </summary>
    [OzA_NiceTypeName("Chat service")]
    [OzA_Icon("OzAppChat_desktop.svg")]
    [DataContract(Name = "OzC_ChatService", Namespace = "Ozeki")]
    [OzA_Description("A chat service is an automated user who can perform various tasks in your chat network.")]
    [OzA_FormHeader(DescriptionLabel = "A chat service can host a conversations and can provide services to users through a dialog.")]
    public class OzC_ChatService : OzManagedItem {

    }
}
