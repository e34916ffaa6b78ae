/*
 * API response whose availability member holds one friend record, or null if the JSON lacks it.
 */
using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;
using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;

namespace Ozeki;

[DataContract]
internal class OzFriendAddResponse : OzJsonApiResponse {
    [DataMember]
    public OzFriendData? availability;
}
