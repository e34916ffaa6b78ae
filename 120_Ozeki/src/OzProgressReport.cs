/*
 * A plain data record for one progress report on a submitted item. It carries the time, status,
 * reference, message, the station, connection and address the item progressed to, and the route
 * the report came through. Attributes map each field to a "ViewReport" SQL column and to a data
 * contract named ProgressReport. Only the date is left out of serialized output when it holds its
 * default value.
 */
using System;
using System.Runtime.Serialization;
namespace Ozeki{

[DataContract(Name="ProgressReport" , Namespace="Ozeki")]
[OzA_NiceTypeName("ProgressReport")]
[OzA_SQLTable("ViewReport")]
public class OzProgressReport{
/// <summary>
/// This is the same table name that OzViewReport declares, so both record types are mapped to one
/// table.
/// </summary>
public const string SQLTableName="ViewReport";
[OzA_SQLColumn("DateTimeOfProgress", DataType=OzDataType.DateTime)]
[DataMember(IsRequired=false,EmitDefaultValue=false)]
public DateTime DateTimeOfProgress;
[OzA_SQLColumn("ProgressStatus")]
[DataMember]
public string ProgressStatus;
[OzA_SQLColumn("SubmitReference")]
[DataMember]
public string SubmitReference;
[OzA_SQLColumn("StatusMessage")]
[DataMember(IsRequired=false)]
public string StatusMessage;
[OzA_SQLColumn("ProgressToStation")]
[DataMember(IsRequired=false)]
public string ProgressToStation;
[OzA_SQLColumn("ProgressToConnection")]
[DataMember(IsRequired=false)]
public string ProgressToConnection;
[OzA_SQLColumn("ProgressToAddress")]
[DataMember(IsRequired=false)]
public string ProgressToAddress;
[OzA_SQLColumn("ProgressReportReceivedThrough")]
[DataMember(IsRequired=false)]
public string ProgressReportReceivedThrough;
}
}
