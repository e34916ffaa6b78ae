/*
 * A bank account record: the attributes map it to the "ozbankaccount" SQL table and describe how
 * its fields appear on forms, lists and the details page. Each mapped property has its own SQL
 * column, and the form, list and details attributes put the visible fields in the "Identification"
 * group. OzBankAccountManager creates these records when a lookup by account number or IBAN finds
 * nothing.
 */
using System.Xml.Serialization;

namespace Ozeki
{
    [OzA_SQLTable("ozbankaccount", ReadIDFromDatabase = true)]
    [OzA_NiceTypeName("Bank account")]
    [OzA_Icon(@"OzAddFriend.svg")]
    [OzA_Description("A bank account")]
    [OzA_ListHeader(AddButtonVisible = OzVisibility.Hidden, RowClickBehaviour = OzEnum_RowClickBehaviour.Details)]
    [System.Runtime.Serialization.DataContract(Name = "OzBankAccount", Namespace = "Ozeki")]
    public class OzBankAccount : OzManagedItemWithName {
        #region ID
        /// <summary>
        /// ID is overridden only so the primary-key attributes can be attached. The column is an
        /// AUTO_INCREMENT int that is left out of INSERT statements, so the database assigns the
        /// value.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "Id")]
        [OzA_Details_ControlTable("ID", Section = "Identification")]
        [OzA_SQLPrimaryColumn("id", DataType = OzDataType.Int, NotNull = true, Constraints = "AUTO_INCREMENT", IncludeInInsert = false)]
        public override string ID { get => base.ID; set => base.ID = value; }
        #endregion


        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("name")]
        [OzA_NiceTypeName("Name")]
        [OzA_Form("Name", Label = "Full name", GroupBox = "Identification")]
        [OzA_List("Name")]
        [OzA_Details_ControlTable("Name", Section = "Identification")]
        public override string Name { get => base.Name; set => base.Name = value; }


        /// <summary>
        /// findOrCreateBankAccount stores and looks this up in upper case with an exact match. For
        /// example, "ab12" is stored as "AB12".
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("accountnumber")]
        [OzA_NiceTypeName("AccountNumber")]
        [OzA_Form("AccountNumber", Label = "Account number", GroupBox = "Identification")]
        [OzA_List("AccountNumber")]
        [OzA_Details_ControlTable("Account no", Section = "Identification")]
        public string AccountNumber { get; set; }


        /// <summary>
        /// findOrCreateBankAccountIBAN fills this in the same way: uppercased and compared by exact
        /// match.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("ibannumber")]
        [OzA_NiceTypeName("IBANNumber")]
        [OzA_Form("IBANNumber", Label = "IBAN", GroupBox = "Identification")]
        [OzA_List("IBANNumber")]
        [OzA_Details_ControlTable("IBAN", Section = "Identification")]
        public string IBANNumber { get; set; }


        /// <summary>
        /// The owner is identified by this id together with OwnerTypeID. Both are strings in code
        /// but int columns in SQL, and they carry no form or list attributes.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("owner_id", DataType = OzDataType.Int)]
        public string OwnerID { get; set; }

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("ownertype_id", DataType = OzDataType.Int)]
        public string OwnerTypeID { get; set; }
    }
}
