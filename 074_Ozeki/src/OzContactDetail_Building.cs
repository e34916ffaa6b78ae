/*
 * Defines the Building contact detail. It only re-declares the inherited DataValue so that the
 * value is serialized, edited in the Detail group box and listed as "Building".
 */
using System;

namespace Ozeki
{
	[Serializable]
	[OzA_NiceTypeName("Building")]
	[OzA_Icon("OzContactDetail_Other.png")]
	[System.Runtime.Serialization.DataContract(
		Name = "OzContactDetail_Building",
		Namespace = "Ozeki")]
	public class OzContactDetail_Building : OzContactDetail
	{
		public OzContactDetail_Building()
		{}
		
		[System.Runtime.Serialization.DataMember]
		[OzA_Form("Building",
			GroupBox = "Detail", Label = "Building", LabelPosition = OzA.LabelPosition.Before)]
		[OzA_List("Building")]
		public override string DataValue { get; set; }
	}
}
