/*
 * Defines the EU Tax Number contact detail. Its DataValue is serialized, edited with the label "EU
 * Tax Number" and listed under the unspaced header "EUTaxNumber".
 */
using System;

namespace Ozeki
{
	[Serializable]
	[OzA_NiceTypeName("EU Tax Number")]
	[OzA_Icon("OzContactDetail_Other.png")]
	[System.Runtime.Serialization.DataContract(
		Name = "OzContactDetail_EUTaxNumber",
		Namespace = "Ozeki")]
	public class OzContactDetail_EUTaxNumber : OzContactDetail
	{
		public OzContactDetail_EUTaxNumber()
		{}
		
		[System.Runtime.Serialization.DataMember]
		[OzA_Form("EUTaxNumber",
			GroupBox = "Detail", Label = "EU Tax Number", LabelPosition = OzA.LabelPosition.Before)]
		[OzA_List("EUTaxNumber")]
		public override string DataValue { get; set; }
	}
}
