/*
 * API response carrying a single conversation record, which is null if absent.
 */
namespace Ozeki;

[System.Runtime.Serialization.DataContract] 
internal class OzConversationOpenResponse : OzJsonApiResponse {
    [System.Runtime.Serialization.DataMember] public OzConversationData? conversation;
}
