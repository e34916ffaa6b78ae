/*
 * Defines the Public Place Name contact detail. Its DataValue is serialized, edited with the label
 * "Public Place Name" and listed under the unspaced header "PublicPlaceName".
 */
using System;

namespace Ozeki
{
	[Serializable]
	[OzA_NiceTypeName("Public Place Name")]
	[OzA_Icon("OzContactDetail_Other.png")]
	[System.Runtime.Serialization.DataContract(
		Name = "OzContactDetail_PublicPlaceName",
		Namespace = "Ozeki")]
	public class OzContactDetail_PublicPlaceName : OzContactDetail
	{
		public OzContactDetail_PublicPlaceName()
		{}
		
		[System.Runtime.Serialization.DataMember]
		[OzA_Form("PublicPlaceName",
			GroupBox = "Detail", Label = "Public Place Name", LabelPosition = OzA.LabelPosition.Before)]
		[OzA_List("PublicPlaceName")]
		public override string DataValue { get; set; }
	}
}
