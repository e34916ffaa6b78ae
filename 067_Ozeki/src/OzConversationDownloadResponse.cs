/*
 * API response holding an array of message envelopes and an array of report records; either array
 * stays null when the JSON lacks it.
 */
using DataContract = System.Runtime.Serialization.DataContractAttribute;
using DataMember = System.Runtime.Serialization.DataMemberAttribute;

namespace Ozeki {
    [DataContract]
    internal class OzConversationDownloadResponse : OzJsonApiResponse {
        [DataMember] public OzEnvelopeData[]? messages;
        [DataMember] public OzReportData[]? reports;
    }
}
