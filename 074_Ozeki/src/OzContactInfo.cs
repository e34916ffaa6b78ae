/*
 * A typed contact value, such as one entry in an entity's contact details, stored in the
 * "ozcontactinfo" table. The type is stored as an id and resolved on demand through
 * OzContactInfoTypeManager's cache. The record belongs to an owner given by an id and an owner
 * type id. It gets history and comment powers.
 */
using System;
using System.Xml.Serialization;

namespace Ozeki
{
    [OzA_SQLTable("ozcontactinfo", ReadIDFromDatabase = true)]
    [OzA_NiceTypeName("ContactInfo")]
    [OzA_Icon(@"OzIcon_social_media/033-networking-2.svg")]
    [OzA_Description("This is a contactInfo record and an entity")]
    [System.Runtime.Serialization.DataContract(Name = "OzContactInfo", Namespace = "Ozeki")]
    public class OzContactInfo : OzManagedItemWithPowers {
        #region ID

        /// <summary>
        /// An auto-increment primary key assigned by the database. On forms it is a hidden input
        /// with an empty label.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "Id")]
        [OzA_Form("ID", Label = "_EMPTY_", Type = typeof(OzGPC_HiddenInput))]
        [OzA_SQLPrimaryColumn("id", DataType = OzDataType.Int, NotNull = true, Constraints = "AUTO_INCREMENT", IncludeInInsert = false)]
        public override string ID { get => base.ID; set => base.ID = value; }
        #endregion

        /// <summary>
        /// The getter returns null for an empty DataTypeID; otherwise it returns whatever the type
        /// manager's cache gives back for that id. The setter ignores null, so a type cannot be
        /// cleared through this property; DataTypeID has to be emptied instead.
        /// </summary>
        public OzContactInfoType DataType
        {
            get
            {
                if (string.IsNullOrEmpty(DataTypeID))
                    return null;

                return OzContactInfoTypeManager.Instance.Cache(DataTypeID);
            }

            set
            {
                if (value == null)
                    return;

                DataTypeID = value.ID;
            }
        }

        /// <summary>
        /// This id is kept in the "contactInfo_id" column.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("contactInfo_id", DataType = OzDataType.Int)]
        public string DataTypeID { get; set; }


        [OzA_SQLColumn("value")]
        [System.Runtime.Serialization.DataMember]
        [OzA_Form("Value", GroupBox = "Detail", Label = "Value")]
        [OzA_List("Value")]
        public string DataValue { get; set; }


        /// <summary>
        /// Attaches history and comment powers to each contact info item.
        /// </summary>
        protected override void CreatePowers()
        {
            CreatePower(typeof(OzPowerEntityHistory));
            CreatePower(typeof(OzPowerEntityComment));
        }

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("owner_id", DataType = OzDataType.Int)]
        public string OwnerID { get; set; }

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("ownertype_id", DataType = OzDataType.Int)]
        public string OwnerTypeID { get; set; }

        /// <summary>
        /// For example, a type named "Email" with value "x" gives "Email: x".
        /// </summary>
        public override string ToString()
        {
            // Without a resolvable DataType the type name part is left empty.
            return DataType?.Name + ": " + DataValue;
        }
    }
}
