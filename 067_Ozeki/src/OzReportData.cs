/*
 * Data contract for one report entry in a conversation download: type, id, station, user and
 * creation time, all nullable strings.
 */
using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;
using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;

namespace Ozeki;

[DataContract]
internal class OzReportData {
    [DataMember]
    public string? Type;

    [DataMember]
    public string? ID;

    [DataMember]
    public string? Station;

    [DataMember]
    public string? User;

    [DataMember]
    public string? Created;
}
