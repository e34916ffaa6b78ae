/*
 * API response holding three nullable string arrays, one for each kind of change notice: friend
 * availability, conversation and conversation list.
 */
namespace Ozeki;

[System.Runtime.Serialization.DataContract]
internal class OzNotificationDownloadResponse : OzJsonApiResponse {
    [System.Runtime.Serialization.DataMember]
    public string[]? friendavailabilitesof;

    [System.Runtime.Serialization.DataMember]
    public string[]? conversationchangedof;

    [System.Runtime.Serialization.DataMember]
    public string[]? conversationlistchangedof;
}
