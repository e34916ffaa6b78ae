/*
 * API response carrying an array of conversation records, which may be null.
 */
namespace Ozeki;

[System.Runtime.Serialization.DataContract] 
internal class OzConversationListResponse : OzJsonApiResponse {
    [System.Runtime.Serialization.DataMember]
    public OzConversationData[]? conversations;
}
