/*
 * Serialized, form-editable settings for automatic credit topup: period, method and amount, with
 * enum pickers for period and method and a number picker for amount.
 */
using System;
using Ozeki;
using Ozeki.Common;
using System.Runtime.Serialization;
using Ozeki.Gui;

namespace Ozeki
{
	[OzA_NiceTypeName("Topup config")]
	[OzA_ListHeader(RowClickBehaviour=OzEnum_RowClickBehaviour.None, IndexVisible=OzVisibility.Hidden)]
	[DataContract(Name="OzTopupConfig", Namespace="Ozeki")]
	public class OzTopupConfig : OzManagedItemWithName
	{
		[OzA_Form("TopupPeriod", Label = "Period", Order = 20, Type=typeof(OzGPC_ComboBox_Enum<OzEnum_TopupPeriod>))]
		[DataMember]
		public OzEnum_TopupPeriod TopupPeriod { get; set; }
		//........................................................................
		[OzA_Form("TopupMethod", Label = "Method", Order = 20, Type = typeof(OzGPC_ComboBox_Enum<OzEnum_TopupMethod>))]
		[DataMember]
		public OzEnum_TopupMethod TopupMethod { get; set; }
		//........................................................................
		[OzA_Form("Amount", Label = "Amount", Order = 40, Type = typeof(OzGPC_NumberPickerInt))]
		[DataMember]
		public int Amount { get; set; }
		//........................................................................
		public OzTopupConfig()
			: base()
		{
			// New configs start with period Disabled, method SetIfBelow and amount 0.
			// OzGPC_CreditPeriodicTopup edits these values through its form.
			TopupPeriod = OzEnum_TopupPeriod.Disabled;
			TopupMethod = OzEnum_TopupMethod.SetIfBelow;
			Amount = 0;
		}
	}
}
