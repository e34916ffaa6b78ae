/*
 * Chat request named "editdisplayname" whose only serialized data member is the new display name
 * string.
 */
using DataContract = System.Runtime.Serialization.DataContractAttribute;
using DataMember = System.Runtime.Serialization.DataMemberAttribute;

namespace Ozeki {
    [DataContract]
    internal class OzConversationGroupEditDisplayName : OzChatRequest {
        [DataMember] public string? displayname;

        public OzConversationGroupEditDisplayName() : base("editdisplayname") { }
    }
}
