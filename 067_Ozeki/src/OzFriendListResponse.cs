/*
 * API response that holds the friend records in its availabilities array, which may be null.
 */
using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;
using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;

namespace Ozeki;

[DataContract]
internal class OzFriendListResponse : OzJsonApiResponse {
    [DataMember]
    public OzFriendData[]? availabilities;
}
