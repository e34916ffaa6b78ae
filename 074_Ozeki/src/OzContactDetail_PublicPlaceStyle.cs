/*
 * Defines the Public Place Style contact detail. Its DataValue is serialized, edited with the
 * label "Public Place Style" and listed under the unspaced header "PublicPlaceStyle".
 */
using System;

namespace Ozeki
{
	[Serializable]
	[OzA_NiceTypeName("Public Place Style")]
	[OzA_Icon("OzContactDetail_Other.png")]
	[System.Runtime.Serialization.DataContract(
		Name = "OzContactDetail_PublicPlaceStyle",
		Namespace = "Ozeki")]
	public class OzContactDetail_PublicPlaceStyle : OzContactDetail
	{
		public OzContactDetail_PublicPlaceStyle()
		{}
		
		[System.Runtime.Serialization.DataMember]
		[OzA_Form("PublicPlaceStyle",
			GroupBox = "Detail", Label = "Public Place Style", LabelPosition = OzA.LabelPosition.Before)]
		[OzA_List("PublicPlaceStyle")]
		public override string DataValue { get; set; }
	}
}
