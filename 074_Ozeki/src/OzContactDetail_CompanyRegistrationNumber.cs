/*
 * Defines the Company Registration Number contact detail. Its DataValue is serialized, edited with
 * a spaced "Company Registration Number" label and listed under the unspaced header
 * "CompanyRegistrationNumber".
 */
using System;

namespace Ozeki
{
	[Serializable]
	[OzA_NiceTypeName("Company Registration Number")]
	[OzA_Icon("OzContactDetail_Other.png")]
	[System.Runtime.Serialization.DataContract(
		Name = "OzContactDetail_CompanyRegistrationNumber",
		Namespace = "Ozeki")]
	public class OzContactDetail_CompanyRegistrationNumber : OzContactDetail
	{
		public OzContactDetail_CompanyRegistrationNumber()
		{}
		
		[System.Runtime.Serialization.DataMember]
		[OzA_Form("CompanyRegistrationNumber",
			GroupBox = "Detail", Label = "Company Registration Number", LabelPosition = OzA.LabelPosition.Before)]
		[OzA_List("CompanyRegistrationNumber")]
		public override string DataValue { get; set; }
	}
}
