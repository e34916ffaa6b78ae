/*
 * Wire form of a view report, used by OzViewReportEx. ViewDate holds an OzDateTime UTC string, and
 * the ViewedAt fields correspond to the ViewedBy properties of OzViewReport.
 */
namespace Ozeki;

[System.Runtime.Serialization.DataContract]
internal class OzViewReportData {
    [System.Runtime.Serialization.DataMember]
    public string? ViewDate;

    [System.Runtime.Serialization.DataMember]
    public string? SubmitReference;

    [System.Runtime.Serialization.DataMember]
    public string? ViewedAtStation;
    [System.Runtime.Serialization.DataMember]
    public string? ViewedAtConnection;
    [System.Runtime.Serialization.DataMember]
    public string? ViewedAtAddress;
    
    [System.Runtime.Serialization.DataMember]
    public string? ViewReportReceivedThrough;
}
