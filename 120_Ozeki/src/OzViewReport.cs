/*
 * Records that an item was viewed: when, by which station, connection and address, and through
 * what route, mapped to the ViewReport SQL table and a data contract. As in the submit report, the
 * address is blanked when it equals the connection. Its getter never returns null. Fork copies the
 * viewer fields and view time into a new report, leaving the reference and received-through fields
 * unset.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki{

[DataContract(Name="OzViewReport" , Namespace="Ozeki")]
[OzA_NiceTypeName("ViewReport")]
[OzA_SQLTable("ViewReport")]
public class OzViewReport{
public const string SQLTableName="ViewReport";
[OzA_SQLColumn("DateTimeOfView", DataType=OzDataType.DateTime)]
[DataMember(IsRequired=false,EmitDefaultValue=false)]
public DateTime DateTimeOfView;
[OzA_SQLColumn("SubmitReference")]
[DataMember(IsRequired=false)]
public string SubmitReference;
string _viewedByConnection;
[OzA_SQLColumn("ViewedByStation")]
[DataMember]
public string ViewedByStation;
/// <summary>
/// The SQL column name differs from the property name, so queries must use
/// ViewedByConnectionAtStation.
/// </summary>
[OzA_SQLColumn("ViewedByConnectionAtStation")]
[DataMember]
public string ViewedByConnection{
	
	get{
		return _viewedByConnection;
	}
	set{
		_viewedByConnection = value;
		if(_viewedByAddress == _viewedByConnection){
			_viewedByAddress = "";
		}
	}
}
string _viewedByAddress;
[OzA_SQLColumn("ViewedByAddress")]
[DataMember]
public string ViewedByAddress{
	get{
		if(_viewedByAddress==null)return "";
		return _viewedByAddress;
	}
	set{
		if(value == ViewedByConnection){
			_viewedByAddress = "";
		}
		else if (value == null){
			_viewedByAddress = "";
		}
		else{
			_viewedByAddress = value;
		}
	}
}

[OzA_SQLColumn("ViewReportReceivedThrough")]
[DataMember(IsRequired=false)]
public string ViewReportReceivedThrough;

public OzViewReport(){
	
}
public OzViewReport(string viewedByAddress,DateTime dateTimeOfView){
	ViewedByAddress = viewedByAddress;
	DateTimeOfView = dateTimeOfView;
}
public OzViewReport Fork()
{
	// Initializers run in the order written, so the address is set first and the following
	// connection assignment blanks it again if they match.
	return new OzViewReport()
	{
	ViewedByAddress = this.ViewedByAddress
	,ViewedByConnection = this.ViewedByConnection
	,ViewedByStation = this.ViewedByStation
	,DateTimeOfView = this.DateTimeOfView
	};
}
}

}
