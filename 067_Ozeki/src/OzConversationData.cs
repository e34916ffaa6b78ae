/*
 * Data contract for one conversation as the chat API serializes it: its id, a group flag,
 * participants as ids and as user records, a display name, and the latest message and report ids.
 */
using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;
using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;

namespace Ozeki;

[DataContract] 
internal class OzConversationData {
    [DataMember] public string? id;
    [DataMember] public bool isgroup;
    [DataMember] public string? instance;
    [DataMember] public string[]? participantids;
    [DataMember] public OzUserData[]? participants;
    [DataMember] public string? secret;
    [DataMember] public string? displayname;
    [DataMember] public string? lastmessageid;
    [DataMember] public string? lastreportid;
}
