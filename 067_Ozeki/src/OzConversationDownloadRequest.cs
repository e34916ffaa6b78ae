/*
 * Chat request named "download" that carries two optional start-date strings as plain text, one
 * for messages and one for reports.
 */
using DataContract = System.Runtime.Serialization.DataContractAttribute;
using DataMember = System.Runtime.Serialization.DataMemberAttribute;

namespace Ozeki {
    [DataContract]
    internal class OzConversationDownloadRequest : OzChatRequest {
        [DataMember] public string? messagestartdate;
        [DataMember] public string? reportstartdate;

        public OzConversationDownloadRequest() : base("download") { }
    }
}
