/*
 * Chat request named "addparticipants" that carries the participant ids to add, plus a secret and
 * a display name string, all nullable and serialized as data members.
 */
using DataContract = System.Runtime.Serialization.DataContractAttribute;
using DataMember = System.Runtime.Serialization.DataMemberAttribute;

namespace Ozeki {
    [DataContract]
    internal class OzConversationGroupAddParticipants : OzChatRequest {
        [DataMember] public string[]? participantids;
        [DataMember] public string? secret;
        [DataMember] public string? displayname;

        public OzConversationGroupAddParticipants() : base("addparticipants") { }
    }
}
