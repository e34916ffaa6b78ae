/*
 * Defines the Country contact detail, whose re-declared DataValue is serialized, edited under the
 * "Country" label in the Detail group box and listed as "Country".
 */
using System;

namespace Ozeki
{
	[Serializable]
	[OzA_NiceTypeName("Country")]
	[OzA_Icon("OzContactDetail_Other.png")]
	[System.Runtime.Serialization.DataContract(
		Name = "OzContactDetail_Country",
		Namespace = "Ozeki")]
	public class OzContactDetail_Country : OzContactDetail
	{
		public OzContactDetail_Country()
		{}
		
		[System.Runtime.Serialization.DataMember]
		[OzA_Form("Country",
			GroupBox = "Detail", Label = "Country", LabelPosition = OzA.LabelPosition.Before)]
		[OzA_List("Country")]
		public override string DataValue { get; set; }
	}
}
