/*
 * Data contract for one envelope in a conversation download. The id, creation time and type are
 * strings, and the payload is kept in Data.
 */
using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;
using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;

namespace Ozeki;

[DataContract] 
internal class OzEnvelopeData {
    [DataMember] public string? ID;
    [DataMember] public string? Created;
    [DataMember] public string? Type;
    [DataMember] public string? Data;

    public const string TYPE_MESSAGE = "Message";
}
