/*
 * Persisted record of one credit change, mapped to the ozcreditevent SQL table and shown in lists,
 * forms and detail tables through its attributes. Each row holds when and by whom the change was
 * made, an event name, the change amount and the resulting balance. OzCreditEventManager creates
 * these records, and ToString renders one as a single log-style line.
 */
using System;
using System.Linq.Expressions;
using Ozeki;
using Ozeki.Common;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// Rows in this table are what OzCreditEventManager.cleanupNow deletes once they are more than
	/// 110 days old.
	/// </summary>
	[OzA_SQLTable("ozcreditevent")]
	[OzA_NiceTypeName("Credit event")]
	[OzA_Description("A credit event happens when credits change due to human or porogrammatic intervention")]
	[OzA_Icon("OzIcon_business_and_people/022-payment-method.svg")]
	[OzA_ListHeader(RowClickBehaviour = OzEnum_RowClickBehaviour.None, IndexVisible = OzVisibility.Hidden)]
	[DataContract(Name="OzCreditEvent", Namespace="Ozeki")]
	public class OzCreditEvent : OzManagedItemWithName
	{
		/// <summary>
		/// ID is overridden only to attach the SQL primary key mapping and a hidden form input. Get
		/// and set pass straight through to the base.
		/// </summary>
		[OzA_SQLPrimaryColumn("id", DataType = OzDataType.Int, NotNull = true)]
		[OzA_Form("ID", Label = "_EMPTY_", Type = typeof(OzGPC_HiddenInput))]
		[DataMember(Name = "Id")]
		public override string ID
		{
			get { return base.ID; }
			set { base.ID = value; }
		}
		//.................................................
		[OzA_SQLColumn("datecreated", DataType = OzDataType.DateTime)]
		[OzA_List("DateCreated", Order=10)]
		[OzA_Form("DateCreated", Label = "Created", Order = 10, Type = typeof(OzGPC_TextBox))]
		[OzA_Order]
		[OzA_ComboOption]
		[DataMember]
		public DateTime DateCreated { get; set; }
		//.................................................
		[OzA_SQLColumn("creator", DataType = OzDataType.Text)]
		[OzA_List("Creator",  Order=20)]
		[OzA_Form("Creator", Label = "Creator", Order = 20, Type = typeof(OzGPC_TextBox))]
		[OzA_Details_ControlTable("Creator", Section="Identification")]
		[DataMember]
		public string Creator { get; set; }
		//.................................................
		[OzA_SQLColumn("name", DataType = OzDataType.Text)]
		[OzA_List("Name",  Order=30)]
		[OzA_Form("Name", Label = "Event name", Order = 30, Type = typeof(OzGPC_TextBox))]
		[OzA_Details_ControlTable("Name", Section = "Identification")]
		[OzA_Order]
		[OzA_ComboOption]
		[DataMember]
		public override string Name { get; set; }
		//.................................................
		[OzA_SQLColumn("change", DataType = OzDataType.Int)]
		[OzA_List("Change", Order = 40)]
		[OzA_Form("Change", Label = "Change", Order = 40, Type = typeof(OzGPC_NumberPickerInt))]
		[OzA_Details_ControlTable("Change", Label = "", Section = "Change")]
		[DataMember]
		public int Change { get; set; }
		//.................................................
		[OzA_SQLColumn("balance", DataType = OzDataType.Int)]
		[OzA_List("Balance", Order = 40)]
		[OzA_Form("Balance", Label = "Balance", Order = 50, Type = typeof(OzGPC_NumberPickerInt))]
		[OzA_Details_ControlTable("Balance", Label = "", Section = "Balance")]
        [DataMember]
		public int Balance { get; set; }
		//.................................................
		public override string ToString()
		{
			// Joins date, name, change and balance with spaces and puts a colon before the
			// balance. For example, name Topup, change 100 and balance 350 give the formatted date
			// followed by Topup 100: 350.
			return
				DateCreated.ToString("yyyy-MM-dd HH:mm:ss") + " " +
				Name + " " +
				Change.ToString() + ": " +
				Balance.ToString()
				;
		}
	}
}
