/*
 * Describes a person record stored in the ozperson table. Its integer ID is generated by the
 * database on insert and read back. Name and nick are exposed to the edit form, the list and the
 * details table. Each person is given history and comment powers, and the record can be presented
 * as a business card.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_SQLTable("ozperson", ReadIDFromDatabase = true)]
	[OzA_NiceTypeName("Person")]
	[OzA_Icon("OzAddFriend.svg")]
	[OzA_Description("A person is a human, who is in contact with us.")]
	[OzA_ListHeader(RowClickBehaviour = OzEnum_RowClickBehaviour.Details, AddButtonVisible = OzVisibility.Hidden)]
	[DataContract(Name = "OzPerson", Namespace = "Ozeki")]
	public class OzPerson : OzManagedItemWithPowersAndDetails
	{
		public OzGPC_BusinessCard GetBusinessCard()
		{
			// A new card object bound to this person is built on every call.
			return new OzGPC_BusinessCard(this);
		}

		[DataMember(Name = "Id")]
		[OzA_Details_ControlTable("ID", Section = "Identification")]
		[OzA_SQLPrimaryColumn("id", DataType = OzDataType.Int, NotNull = true, Constraints = "AUTO_INCREMENT",
			IncludeInInsert = false)]
		public override string ID
		{
			get { return base.ID; }
			set { base.ID = value; }
		}

		[DataMember]
		[OzA_SQLColumn("name")]
		[OzA_NiceTypeName("Name")]
		[OzA_Form("Name", Label = "Full name", GroupBox = "Identification")]
		[OzA_List("Full Name")]
		[OzA_Details_ControlTable("Name", Section = "Identification")]
		public override string Name
		{
			get { return base.Name; }
			set { base.Name = value; }
		}

		[DataMember]
		[OzA_SQLColumn("nick")]
		[OzA_NiceTypeName("Nick")]
		[OzA_Form("Nick", Label = "Nick", GroupBox = "Identification")]
		[OzA_List("Nick")]
		[OzA_Details_ControlTable("Nick", Section = "Identification")]
		public string Nick { get; set; }

		/// <summary>
		/// Attaches the entity history and entity comment powers to the person.
		/// </summary>
		protected override void CreatePowers()
		{
			CreatePower(typeof(OzPowerEntityHistory));
			CreatePower(typeof(OzPowerEntityComment));
		}
	}
}
