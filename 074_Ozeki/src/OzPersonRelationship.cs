/*
 * A relationship between a person and another entity, stored in the "ozpersonrelationship" table.
 * The other side is given by FriendID and FriendTypeID. The record holds a role name, start and
 * end dates, an ended flag and a relevance number. The person is stored as PersonID and resolved
 * through OzPersonManager's cache when the Person property is read.
 */
using System;

namespace Ozeki
{
    [OzA_SQLTable("ozpersonrelationship", ReadIDFromDatabase = true)]
    [OzA_NiceTypeName("Person relationship")]
    [OzA_Icon(@"OzIcon_social_media/033-networking-2.svg")]
    [OzA_Description("This is a link between a person and an entity")]
    [System.Runtime.Serialization.DataContract(Name = "OzPersonRelationship", Namespace = "Ozeki")]
    public class OzPersonRelationship : OzManagedItem
    {
        /// <summary>
        /// Gets the person's business card and appends a label with RoleName. If Person cannot be
        /// resolved, the call on null throws NullReferenceException.
        /// </summary>
        public OzGPC_BusinessCard GetBusinessCard()
        {
            var o = Person.GetBusinessCard();

            o.Add(new OzGPC_Label(RoleName));

            return o;
        }
        #region ID
        [System.Runtime.Serialization.DataMember(Name = "Id")]
        [OzA_Form("ID", Label = "_EMPTY_", Type = typeof(OzGPC_HiddenInput))]
        [OzA_SQLPrimaryColumn("id", DataType = OzDataType.Int, NotNull = true,Constraints ="AUTO_INCREMENT", IncludeInInsert = false)]
        public override string ID { get => base.ID; set => base.ID = value; }
        #endregion

        /// <summary>
        /// The getter returns null for an empty PersonID and otherwise asks the person manager's
        /// cache. The setter ignores null, so the link to the person can only be cleared through
        /// PersonID.
        /// </summary>
        public OzPerson Person
        {
            get
            {
                if (string.IsNullOrEmpty(PersonID))
                    return null;

                return OzPersonManager.Instance.Cache(PersonID);
            }
            set
            {
                if (value == null)
                    return;

                PersonID = value.ID;
            }
        }

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("person_id", DataType = OzDataType.Int)]
        public string PersonID { get; set; }

        /// <summary>
        /// Together with FriendTypeID, this identifies the entity on the other side of the
        /// relationship.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("friend_id", DataType = OzDataType.Int)]
        public string FriendID { get; set; }

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("friendtype_id", DataType = OzDataType.Int)]
        public string FriendTypeID { get; set;}

        /// <summary>
        /// StartDate and EndDate hold DateTime.MinValue until they are set. Whether the
        /// relationship has ended is kept separately in IsEnded.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("startdate", DataType = OzDataType.DateTime)]
        public DateTime StartDate { get; set; }

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("enddate", DataType = OzDataType.DateTime)]
        public DateTime EndDate { get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("ended", DataType = OzDataType.Bool)]
        public bool IsEnded { get; set; } = false;
        
        /// <summary>
        /// Starts at 0. The property name Relavance maps to the "relevance" column.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("relevance", DataType = OzDataType.Int)]
        public int Relavance { get; set; } = 0;

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("rolename", DataType = OzDataType.Text)]
        public string RoleName { get; set; }


        /// <summary>
        /// For example, a person whose ToString is "P" with role "Manager" gives "P Manager".
        /// </summary>
        public override string ToString()
        {
            // When Person is not set, only the role name is shown.
            return Person?.ToString() + " " + RoleName;
        }
    }
}
