/*
 * Holds the automatic topup settings edited on the topup form: a period, a method and an amount.
 * Each is serialized as a data member and shown as a form field.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("Topup config")]
	[OzA_ListHeader(IndexVisible = OzVisibility.Hidden
		, RowClickBehaviour = OzEnum_RowClickBehaviour.None)]
	[DataContract(Name = "OzTopupConfig", Namespace = "Ozeki")]
	public class OzTopupConfig : OzManagedItemWithName
	{
		//===================================================================
		[DataMember]
		[OzA_Form("TopupPeriod", Order = 20, Label = "Period", Type = typeof(OzGPC_ComboBox_Enum<OzEnum_TopupPeriod>))]
		public OzEnum_TopupPeriod TopupPeriod { get; set; }

		/// <summary>
		/// Shares form order 20 with TopupPeriod.
		/// </summary>
		[DataMember]
		[OzA_Form("TopupMethod", Order = 20, Label = "Method", Type = typeof(OzGPC_ComboBox_Enum<OzEnum_TopupMethod>))]
		public OzEnum_TopupMethod TopupMethod { get; set; }

		[DataMember]
		[OzA_Form("Amount", Order = 40, Label = "Amount", Type = typeof(OzGPC_NumberPickerInt))]
		public int Amount { get; set; }

		/// <summary>
		/// Defaults for a new config: period Disabled, method SetIfBelow and amount 0.
		/// </summary>
		public OzTopupConfig()
		{
			TopupPeriod = OzEnum_TopupPeriod.Disabled;
			TopupMethod = OzEnum_TopupMethod.SetIfBelow;
			Amount = 0;
		}

	}	
}
