/*
 * Defines the Door contact detail, whose re-declared DataValue is serialized, edited under the
 * "Door" label in the Detail group box and listed as "Door".
 */
using System;

namespace Ozeki
{
	[Serializable]
	[OzA_NiceTypeName("Door")]
	[OzA_Icon("OzContactDetail_Other.png")]
	[System.Runtime.Serialization.DataContract(
		Name = "OzContactDetail_Door",
		Namespace = "Ozeki")]
	public class OzContactDetail_Door : OzContactDetail
	{
		public OzContactDetail_Door()
		{}
		
		[System.Runtime.Serialization.DataMember]
		[OzA_Form("Door",
			GroupBox = "Detail", Label = "Door", LabelPosition = OzA.LabelPosition.Before)]
		[OzA_List("Door")]
		public override string DataValue { get; set; }
	}
}
