/*
 * Chat request named "removeparticipant" that carries one participant id; unlike adding
 * participants, it takes a single id rather than an array.
 */
using DataContract = System.Runtime.Serialization.DataContractAttribute;
using DataMember = System.Runtime.Serialization.DataMemberAttribute;

namespace Ozeki {
    [DataContract]
    internal class OzConversationGroupRemoveParticipant : OzChatRequest {
        [DataMember] public string? participantid;

        public OzConversationGroupRemoveParticipant() : base("removeparticipant") { }
    }
}
