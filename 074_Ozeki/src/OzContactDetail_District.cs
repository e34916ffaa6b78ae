/*
 * Defines the District contact detail. Its DataValue is serialized, shown on the form with the
 * label "Town" and listed under the header "District".
 */
using System;

namespace Ozeki
{
	[Serializable]
	[OzA_NiceTypeName("District")]
	[OzA_Icon("OzContactDetail_Other.png")]
	[System.Runtime.Serialization.DataContract(
		Name = "OzContactDetail_District",
		Namespace = "Ozeki")]
	public class OzContactDetail_District : OzContactDetail
	{
		public OzContactDetail_District()
		{}
		
		[System.Runtime.Serialization.DataMember]
		[OzA_Form("District",
			GroupBox = "Detail", Label = "Town", LabelPosition = OzA.LabelPosition.Before)]
		[OzA_List("District")]
		public override string DataValue { get; set; }
	}
}
