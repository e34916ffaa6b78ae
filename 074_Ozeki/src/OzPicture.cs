/*
 * A picture record in the "ozpicture" table, holding a title and a path. The record belongs to an
 * owner given by an id and an owner type id. It gets history and comment powers.
 */
using System;

namespace Ozeki
{
    [OzA_SQLTable("ozpicture", ReadIDFromDatabase = true)]
    [OzA_NiceTypeName("Picture")]
    [OzA_Icon(@"OzIcon_social_media/033-networking-2.svg")]
    [OzA_Description("This is a picture")]
    [System.Runtime.Serialization.DataContract(Name = "OzPicture", Namespace = "Ozeki")]
    public class OzPicture : OzManagedItemWithPowers 
    {
        #region ID 

        /// <summary>
        /// An auto-increment key assigned by the database, shown on forms as a hidden input.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "Id")]
        [OzA_Form("ID", Label = "_EMPTY_", Type = typeof(OzGPC_HiddenInput))]
        [OzA_SQLPrimaryColumn("id", DataType = OzDataType.Int, NotNull = true, Constraints = "AUTO_INCREMENT", IncludeInInsert = false)]
        public override string ID { get => base.ID; set => base.ID = value; }
        #endregion

        /// <summary>
        /// Title and Path are both labelled "Value" on the form, and both sit in the "Details"
        /// group.
        /// </summary>
        [OzA_SQLColumn("title")]
        [System.Runtime.Serialization.DataMember]
        [OzA_Form("Title", GroupBox = "Details", Label = "Value")]
        [OzA_List("Title")]
        public string Title { get; set; }

        [OzA_SQLColumn("path")]
        [System.Runtime.Serialization.DataMember]
        [OzA_Form("Path", GroupBox = "Details", Label = "Value")]
        [OzA_List("Path")]
        public string Path { get; set; }


        /// <summary>
        /// The owner is identified by this id together with OwnerTypeID. Both are int columns held
        /// as strings.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("owner_id", DataType = OzDataType.Int)]
        public string OwnerID { get; set; }

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("ownertype_id", DataType = OzDataType.Int)]
        public string OwnerTypeID { get; set; }

        /// <summary>
        /// Attaches history and comment powers to each picture.
        /// </summary>
        protected override void CreatePowers()
        {
            CreatePower(typeof(OzPowerEntityHistory));
            CreatePower(typeof(OzPowerEntityComment));
        }
    }
}
