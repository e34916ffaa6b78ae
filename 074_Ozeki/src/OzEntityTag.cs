using System;
using System.Runtime.Serialization;
using OzBase;

namespace Ozeki
{
	/// <summary>
	/// This is a custom tag attached to an entity
	/// </summary>
	[OzA_SQLTable( "ozentitytag", ReadIDFromDatabase = true )]
	[OzA_NiceTypeName( "Entity tag" )]
	[OzA_Icon( "OzIcon_social_media/033-networking-2.svg" )]
	[OzA_Description( "This is a custom tag attached to an entity" )]
	[DataContract( Name = "OzEntityTag", Namespace = "Ozeki" )]
	public class OzEntityTag : OzManagedItem {
		/// <summary>
		/// Gets/Sets the tag ID
		/// </summary>
		[DataMember( Name = "Id" )]
		[OzA_Form( "ID", Label = "_EMPTY_", Type = typeof( OzGPC_HiddenInput ) )]
		[OzA_SQLPrimaryColumn( "id", DataType = OzDataType.Int, NotNull = true, Constraints = "AUTO_INCREMENT", IncludeInInsert = false )]
		public override string ID {
			// The override exists only to attach the auto-increment primary key and hidden form
			// field attributes; the value itself is the base ID.
			get {
				return base.ID;
			}
			set {
				base.ID = value;
			}
		}


		/// <summary>
		/// Gets/Sets the tag type
		/// </summary>
		public OzEntityTagType TagType {
			get {
				// A null or empty TagTypeID means no tag type is set, so the lookup is skipped and
				// null is returned.
				if( string.IsNullOrEmpty( TagTypeID ) ) {
					return null;
				}
				return OzEntityTagTypeManager.Instance.Cache( TagTypeID );
			}
			set {
				// Assigning null leaves the existing TagTypeID unchanged, so this setter cannot
				// clear the tag type.
				if( value == null ) {
					return;
				}
				TagTypeID = value.ID;
			}
		}

		/// <summary>
		/// Gets/Sets the tag type ID
		/// </summary>
		[DataMember]
		[OzA_SQLColumn( "tagtype_id", DataType = OzDataType.Varchar255 )]
		public string TagTypeID { get;	set; }

		/// <summary>
		/// Gets/Sets the tag value
		/// </summary>
		[DataMember]
		[OzA_SQLColumn( "tagvalue", DataType = OzDataType.Text )]
		public string Value { get; set; }

		/// <summary>
		/// Gets/Sets the onwer entity ID
		/// </summary>
		[DataMember]
		[OzA_SQLColumn( "owner_id", DataType = OzDataType.Int )]	
		public string OwnerID { get; set; }

		/// <summary>
		/// Gets/Sets the onwner entity type ID
		/// </summary>
		[DataMember]
		[OzA_SQLColumn( "ownertype_id", DataType = OzDataType.Int )]
		public string OwnerTypeID { get; set; }

		/// <summary>
		/// Initializes a new instance of the OzEntityTag class
		/// </summary>
		public OzEntityTag() {
		}
	}
}
