/*
 * Chat request named "search". Unlike the other requests here, its query is non-nullable and is
 * set only through the constructor.
 */
using DataContract = System.Runtime.Serialization.DataContractAttribute;
using DataMember = System.Runtime.Serialization.DataMemberAttribute;

namespace Ozeki;

[DataContract]
internal class OzFriendSearchRequest : OzChatRequest {
    [DataMember] public string query;

    public OzFriendSearchRequest(string query) : base("search") {
        this.query = query;
    }
}
