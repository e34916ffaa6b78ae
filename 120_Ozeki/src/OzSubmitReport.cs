/*
 * Records the outcome of submitting an item to a connection: status, result time, reference,
 * message, and the station, connection and address it went to, mapped to the SubmitReport SQL
 * table and a data contract. The connection and address properties blank the address whenever it
 * equals the connection, so the address only holds a distinct value. ToTags and FromTags convert
 * the report to and from a string dictionary, using the nice names of SubmitStatusType as status
 * text. ToString builds a one-line summary. Every constructor stamps the result time with
 * OzDateTime.Now.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki{

[DataContract(Name="OzSubmitReport" , Namespace="Ozeki")]
[OzA_NiceTypeName("SubmitReport")]
[OzA_SQLTable("SubmitReport")]
public class OzSubmitReport : OzManagedItem{
public enum SubmitStatusType:byte{
	[OzA_NiceTypeName("Not yet submitted")]
	NotYetSubmitted =0,
	[OzA_NiceTypeName("Submitted")]
	Submitted,
	[OzA_NiceTypeName("Rejected")]
	Rejected
}
public const string SQLTableName = "SubmitReport";
[OzA_SQLColumn("SubmitResultDate", DataType=OzDataType.DateTime)]
[DataMember(IsRequired=false,EmitDefaultValue=false)]
public DateTime SubmitResultDate;
[OzA_SQLColumn("SubmitStatus" )]
[DataMember]
public SubmitStatusType SubmitStatus;
[OzA_SQLColumn("SubmitReference")]
[DataMember]
public string SubmitReference;
[OzA_SQLColumn("StatusMessage")]
[DataMember]
public string StatusMessage;

[OzA_SQLColumn("SubmittedToStation")]
[DataMember(IsRequired=false)]
public string SubmittedToStation;

string _submittedToConnection;
[OzA_SQLColumn("SubmittedToConnection")]
[DataMember]
public string SubmittedToConnection
{
	get{
		return _submittedToConnection;
	}
	set{
		_submittedToConnection = value;
		// Setting the connection clears a matching address: with address "A", setting the
		// connection to "A" leaves the address as "". Two nulls also count as a match.
		if(_submittedToConnection == _submittedToAddress){
			_submittedToAddress = "";
		}
	}
}
string _submittedToAddress;
[OzA_SQLColumn("SubmittedToAddress")]
[DataMember]
public string SubmittedToAddress{
	get{
		return _submittedToAddress;
	}
	set{
		// A value equal to the current connection, or null, is stored as "", so the getter returns
		// "" rather than null once the setter has run.
		if(value == SubmittedToConnection){
			_submittedToAddress = "";
		}
		else if (value == null){
			_submittedToAddress = "";
		}
		else{
			_submittedToAddress = value;
		}
	}
}
[OzA_SQLColumn("SubmittedThrough")]
[DataMember(IsRequired=false)]
public string SubmittedThrough;


public override string ToString()
{
	StringBuilder sb = new StringBuilder();
	
	sb.Append(OzSubmitReport.ToStringSubmitStatus(this.SubmitStatus));
	sb.Append("; To connection: ");
	sb.Append(this.SubmittedToConnection);
	sb.Append("; To address: ");
	sb.Append(this.SubmittedToAddress);
	
	sb.Append("; Submitted: ");
	sb.Append(SubmitResultDate.ToString("yyyy-MM-dd HH:mm:ss"));
	
	// The date is always written, while reference and status message are added only when they hold
	// text.
	if(!string.IsNullOrEmpty(SubmitReference)){
		sb.Append("; Reference: ");
		sb.Append(SubmitReference);
	}
	
	if(!string.IsNullOrEmpty(StatusMessage)){
		sb.Append("; Status: ");
		sb.Append(StatusMessage);
	}
	
	
	return sb.ToString();
}

public Dictionary<string,string> ToTags()
{
	// The keys here must match those read by FromTags. The date is written only to whole seconds,
	// and reference or message may be null values.
	return	new Dictionary<string,string>(){
		{"SubmittedToAddress"	,SubmittedToAddress}
		,{"SubmittedToConnection"	,SubmittedToConnection}
		,{"SubmitStatus",ToStringSubmitStatus(this.SubmitStatus)}
		,{"SubmitDate",SubmitResultDate.ToString("yyyy-MM-dd HH:mm:ss")}
		,{"SubmitReference",SubmitReference}
		,{"StatusMessage",StatusMessage}
	}; 
}
public void FromTags(Dictionary<string,string> tags)
{
	// The address is assigned before the connection, and the connection setter on the next line
	// still blanks the address when the two tags hold the same text.
	SubmittedToAddress = OzTag.GetStringTag("SubmittedToAddress",tags);
	SubmittedToConnection = OzTag.GetStringTag("SubmittedToConnection",tags);
	string  dsString = OzTag.GetStringTag("SubmitStatus",tags);
	SubmitStatus = FromStringSubmitStatus(dsString);
	SubmitResultDate = OzTag.GetDateTag("SubmitDate",tags);
	SubmitReference = OzTag.GetStringTag("SubmitReference",tags);
	StatusMessage = OzTag.GetStringTag("StatusMessage",tags);
}

public static string ToStringSubmitStatus(SubmitStatusType submitStatus)
{
	return  OzA_NiceTypeName.Get(submitStatus);
}
public static SubmitStatusType FromStringSubmitStatus(string deliveryStartusString)
{
	// Only the exact nice names of NotYetSubmitted and Submitted are recognised. Any other text,
	// including null or empty, is read as Rejected.
	if(deliveryStartusString == OzA_NiceTypeName.Get(SubmitStatusType.NotYetSubmitted) )
		return SubmitStatusType.NotYetSubmitted;
	else if (deliveryStartusString == OzA_NiceTypeName.Get(SubmitStatusType.Submitted))
		return SubmitStatusType.Submitted;
	else
		return SubmitStatusType.Rejected;
}
public OzSubmitReport() // OzSubmitReport Constructor
{
	SubmitResultDate = OzDateTime.Now;
	SubmitStatus = SubmitStatusType.NotYetSubmitted;
}
public OzSubmitReport(string submitterConnection, SubmitStatusType status) // OzSubmitReport Constructor
{
	SubmitResultDate = OzDateTime.Now;
	SubmitStatus = status;
	SubmittedToConnection  = submitterConnection;
	
}
public OzSubmitReport(string submitterConnection, SubmitStatusType status,string reference):
	this(submitterConnection,status)
{
	SubmitReference = reference;
}
public OzSubmitReport(string submitterConnection, SubmitStatusType status,string reference,string errorMessage):
	this(submitterConnection,status,reference)
{
	StatusMessage = errorMessage;
}
public OzSubmitReport(string submitterConnection, OzProcResult status,string reference,string errorMessage)
{
	SubmitResultDate = OzDateTime.Now;
	// Both Submitted and Success map to Submitted. Any other OzProcResult leaves the field at the
	// enum default, NotYetSubmitted, because that member is 0.
	switch(status){
	case OzProcResult.Rejected:
		SubmitStatus = SubmitStatusType.Rejected;
		break;
	case OzProcResult.Submitted:
		SubmitStatus = SubmitStatusType.Submitted;
		break;
	case OzProcResult.Success:
		SubmitStatus = SubmitStatusType.Submitted;
		break;
	}
	
	SubmitReference = reference;
	StatusMessage = errorMessage;
	SubmittedToConnection  = submitterConnection;
	
}



}

}
