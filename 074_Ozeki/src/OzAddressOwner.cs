/*
 * Maps one row of the ozaddressowner table, which links an address record to an owner given by an
 * owner ID and an owner type ID. The Address property reads AddressID and resolves it through the
 * address manager's cache. Writing Address stores only the address's ID, so the IDs are what gets
 * persisted and serialized.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_SQLTable("ozaddressowner", ReadIDFromDatabase = true)]
	[OzA_NiceTypeName("Address owner")]
	[OzA_Icon("OzIcon_social_media/033-networking-2.svg")]
	[OzA_Description("This is a link between an address record and an entity")]
	[DataContract(Name = "OzAddressOwner", Namespace = "Ozeki")]
	public class OzAddressOwner : OzManagedItem
	{
		[DataMember(Name = "Id")]
		[OzA_Form("ID", Type = typeof(OzGPC_HiddenInput), Label = "_EMPTY_")]
		[OzA_SQLPrimaryColumn("id", DataType = OzDataType.Int, NotNull = true, Constraints = "AUTO_INCREMENT",
			IncludeInInsert = false)]
		public override string ID
		{
			get { return base.ID; }
			set { base.ID = value; }
		}

		public OzAddress Address
		{
			get
			{
				// A null or empty AddressID means no address is linked, and null is returned
				// without consulting the cache.
				if (string.IsNullOrEmpty(AddressID))
					return null;

				return OzAddressManager.Instance.Cache(AddressID);
			}
			set
			{
				// Assigning null is ignored and AddressID keeps its previous value.
				if (value == null)
					return;

				AddressID = value.ID;
			}
		}

		[DataMember]
		[OzA_SQLColumn("address_id", DataType = OzDataType.Int)]
		public string AddressID { get; set; }

		[DataMember]
		[OzA_SQLColumn("owner_id", DataType = OzDataType.Int)]
		public string OwnerID { get; set; }

		[DataMember]
		[OzA_SQLColumn("ownertype_id", DataType = OzDataType.Int)]
		public string OwnerTypeID { get; set; }
	}

}
