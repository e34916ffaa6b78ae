/*
 * Describes one change to a user's credits as a stored record. Through attributes, each property
 * maps at once to a column of the ozcreditevent SQL table, a list column, a form field and a
 * details row. Both the change and a balance are kept on each row, so a past balance can be read
 * from a single entry. OzCreditEventManager.AddEvent creates these rows.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// Used to track changes to credits. Not used for current balance logic. 
	/// It is a logging feature to troubleshoot and recreate historical credit state information if needed.
	/// </summary>
	[OzA_SQLTable("ozcreditevent")]
	[OzA_NiceTypeName("Credit event")]
    [OzA_Description("A credit event happens when credits change due to human or porogrammatic intervention")]
    [OzA_Icon("OzIcon_business_and_people/022-payment-method.svg")]
	[OzA_ListHeader(IndexVisible = OzVisibility.Hidden
		, RowClickBehaviour = OzEnum_RowClickBehaviour.None)]
	[DataContract(Name = "OzCreditEvent", Namespace = "Ozeki")]
	public class OzCreditEvent : OzManagedItemWithName
	{
		/// <summary>
		/// The property is a string but is stored as a not-null int primary key column, and it is
		/// hidden on the form.
		/// </summary>
		[DataMember(Name = "Id")]
		[OzA_Form("ID", Label = "_EMPTY_", Type = typeof(OzGPC_HiddenInput))]
		[OzA_SQLPrimaryColumn("id", DataType = OzDataType.Int, NotNull = true)]
		public override string ID { get => base.ID; set => base.ID = value; }

		[DataMember]
		[OzA_List("DateCreated", Order = 10)]
		[OzA_Form("DateCreated", Order = 10, Label = "Created", Type = typeof(OzGPC_TextBox))]
		[OzA_SQLColumn("datecreated", DataType = OzDataType.DateTime)]
		[OzA_Order]
		[OzA_ComboOption]
		public DateTime DateCreated { get; set; }

		[DataMember]
		[OzA_List("Creator", Order = 20)]
		[OzA_SQLColumn("creator", DataType = OzDataType.Text)]
		[OzA_Form("Creator", Order = 20, Label = "Creator", Type = typeof(OzGPC_TextBox))]
		[OzA_Details_ControlTable("Creator", Section = "Identification")]
		public string Creator { get; set; }

		[DataMember]
		[OzA_List("Name", Order = 30)]
		[OzA_SQLColumn("name", DataType = OzDataType.Text)]
		[OzA_Form("Name", Order = 30, Label = "Event name", Type = typeof(OzGPC_TextBox))]
		[OzA_Details_ControlTable("Name", Section = "Identification")]
		[OzA_Order]
		[OzA_ComboOption]
		public override string Name { get; set; }

		[DataMember]
		[OzA_List("Change", Order = 40)]
		[OzA_SQLColumn("change", DataType = OzDataType.Int)]
		[OzA_Form("Change", Order = 40, Label = "Change", Type =typeof(OzGPC_NumberPickerInt))]
		[OzA_Details_ControlTable("Change", Label = "", Section = "Change")]
		public int Change { get; set; }

		/// <summary>
		/// Balance has the same list order as Change (40), while their form orders differ (40 and
		/// 50).
		/// </summary>
		[DataMember]
		[OzA_List("Balance", Order = 40)]
		[OzA_SQLColumn("balance", DataType = OzDataType.Int)]
		[OzA_Form("Balance", Order = 50, Label = "Balance", Type = typeof(OzGPC_NumberPickerInt))]
		[OzA_Details_ControlTable("Balance", Label = "", Section = "Balance")]
		public int Balance { get; set; }

		public override string ToString()
		{
			// Writes the date and time in a sortable 24-hour format, then the name, the change
			// and, after a colon, the balance. For example, name Topup, change 100 and balance 250
			// end the line with 'Topup 100: 250'.
			return DateCreated.ToString("yyyy-MM-dd HH:mm:ss") + " " + Name + " " + Change.ToString() + ": " + Balance.ToString();
		}

	}
}
