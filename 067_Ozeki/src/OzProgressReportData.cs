/*
 * Wire form of a progress report, filled and read by OzProgressReportEx. Status stays a plain
 * string, and ProgressDate holds an OzDateTime UTC string. ProgressReportReceivedThrough maps one
 * to one onto the same-named OzProgressReport property.
 */
namespace Ozeki;

[System.Runtime.Serialization.DataContract]
internal class OzProgressReportData {
    [System.Runtime.Serialization.DataMember]
    public string? ProgressStatus;

    [System.Runtime.Serialization.DataMember]
    public string? ProgressDate;

    [System.Runtime.Serialization.DataMember]
    public string? SubmitReference;

    [System.Runtime.Serialization.DataMember]
    public string? StatusMessage;
    [System.Runtime.Serialization.DataMember]
    public string? ProgressToStation;
    [System.Runtime.Serialization.DataMember]
    public string? ProgressToConnection;
    [System.Runtime.Serialization.DataMember]
    public string? ProgressToAddress;
    
    [System.Runtime.Serialization.DataMember]
    public string? ProgressReportReceivedThrough;
}
