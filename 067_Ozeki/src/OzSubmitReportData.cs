/*
 * Wire form of a submit report, filled and read by OzSubmitReportEx. SubmitStatus holds the
 * attribute name of a SubmitStatusType value rather than the enum itself, and SubmitDate holds an
 * OzDateTime UTC string.
 */
namespace Ozeki;

[System.Runtime.Serialization.DataContract]
internal class OzSubmitReportData {
    [System.Runtime.Serialization.DataMember]
    public string? SubmitStatus;

    [System.Runtime.Serialization.DataMember]
    public string? SubmitDate;

    [System.Runtime.Serialization.DataMember]
    public string? SubmitReference;

    [System.Runtime.Serialization.DataMember]
    public string? StatusMessage;
    [System.Runtime.Serialization.DataMember]
    public string? SubmittedToStation;
    [System.Runtime.Serialization.DataMember]
    public string? SubmittedToConnection;
    [System.Runtime.Serialization.DataMember]
    public string? SubmittedToAddress;
    [System.Runtime.Serialization.DataMember]
    public string? SubmittedThrough;
}
