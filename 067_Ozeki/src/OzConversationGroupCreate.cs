/*
 * Chat request named "create" that carries an optional array of participant ids and an optional
 * display name.
 */
using DataContract = System.Runtime.Serialization.DataContractAttribute;
using DataMember = System.Runtime.Serialization.DataMemberAttribute;

namespace Ozeki {
    [DataContract]
    internal class OzConversationGroupCreate : OzChatRequest {
        [DataMember] public string[]? participantids;
        [DataMember] public string? displayname;

        public OzConversationGroupCreate() : base("create") { }
    }
}
