/*
 * Defines one exchange-rate row in the ozexchange table: a currency name, its rate and the
 * reference date. Lists order rows newest first by reference date.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ozeki
{
	[Serializable]
	[OzA_NiceTypeName("Exchange rate", Plural = "Exchange rates")]
	[DataContract(Name = "OzExchange", Namespace = "Ozeki")]
	[OzA_Description("Currency exchange rates based on the database of the European Central Bank. All currencies are quoted against the Hungarian forint (HUF).")]
	[OzA_SQLTable("ozexchange")]
	public class OzExchange : OzManagedItemWithVisibleName
	{
		public const string SQLTableName = "ozexchange";

		[OzA_ComboOption, OzA_SQLColumn("name"), DataMember, OzA_List("Name"), OzA_Form("Name", Label = "Name", GroupBox = "Currency")]
		public override string Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
			}
		}

		[OzA_SQLColumn("rate", DataType = OzDataType.Double), DataMember, OzA_List("Rate"), OzA_Form("Rate", Label = "Rate", GroupBox = "Currency", CSSStyle = "width: 80px")]
		public double Rate { get; set; }

		[DataMember, OzA_SQLColumn("referencedate", DataType = OzDataType.DateTime), OzA_Order(Direction = OzOrderDirection.Descending), OzA_List("Date", Type = typeof(OzGPC_DateLabel))]
		public DateTime ReferenceDate { get; set; }

		/// <summary>
		/// New rows take the current time as their reference date unless one is set.
		/// </summary>
		public OzExchange()
		{
			ReferenceDate = DateTime.Now;
		}

		/// <summary>
		/// Builds a complete row in one step.
		/// </summary>
		public OzExchange(string name, double rate, DateTime date)
		{
			Name = name;
			Rate = rate;
			ReferenceDate = date;
		}
	}
}
