/*
 * Defines the City contact detail, whose re-declared DataValue is serialized, edited under the
 * "City" label in the Detail group box and listed as "City".
 */
using System;

namespace Ozeki
{
	[Serializable]
	[OzA_NiceTypeName("City")]
	[OzA_Icon("OzContactDetail_Other.png")]
	[System.Runtime.Serialization.DataContract(
		Name = "OzContactDetail_City",
		Namespace = "Ozeki")]
	public class OzContactDetail_City : OzContactDetail
	{
		public OzContactDetail_City()
		{}
		
		[System.Runtime.Serialization.DataMember]
		[OzA_Form("City",
			GroupBox = "Detail", Label = "City", LabelPosition = OzA.LabelPosition.Before)]
		[OzA_List("City")]
		public override string DataValue { get; set; }
	}
}
