/*
 * Chat request built with the name "add", carrying a single message string.
 */
namespace Ozeki;

[System.Runtime.Serialization.DataContract]
internal class OzConversationAddRequest : OzChatRequest {
    [System.Runtime.Serialization.DataMember]
    public string? message;

    public OzConversationAddRequest() : base("add") { }
}
