/*
 * Defines the Floor contact detail, whose re-declared DataValue is serialized, edited under the
 * "Floor" label in the Detail group box and listed as "Floor".
 */
using System;

namespace Ozeki
{
	[Serializable]
	[OzA_NiceTypeName("Floor")]
	[OzA_Icon("OzContactDetail_Other.png")]
	[System.Runtime.Serialization.DataContract(
		Name = "OzContactDetail_Floor",
		Namespace = "Ozeki")]
	public class OzContactDetail_Floor : OzContactDetail
	{
		public OzContactDetail_Floor()
		{}
		
		[System.Runtime.Serialization.DataMember]
		[OzA_Form("Floor",
			GroupBox = "Detail", Label = "Floor", LabelPosition = OzA.LabelPosition.Before)]
		[OzA_List("Floor")]
		public override string DataValue { get; set; }
	}
}
