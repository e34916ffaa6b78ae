/*
 * Country record stored in the ozcountry SQL table and serialized as a data contract, whose
 * attributes also set up list columns, form fields, sorting and validation. Constructors fill it
 * either from a .NET RegionInfo, including the currency fields, or from explicit names, ISO codes
 * and an ID.
 */
using System.Globalization;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_SQLTable("ozcountry", ReadIDFromDatabase = true)]
    [OzA_NiceTypeName("Country", Plural = "Countries")]
    [OzA_FormHeader(DescriptionTitle = "Country", DescriptionLabel = "Using this form you can add countries to the country list.")]
    [DataContract(Name = "OzCountry", Namespace = "Ozeki")]
    public class OzCountry : OzManagedItemWithName
    {
        /// <summary>
        /// Matches the table name given in the OzA_SQLTable attribute on the class.
        /// </summary>
        public const string SQLTableName = "ozcountry";
        private string _name;

        /// <summary>
        /// Overridden only to attach mappings: the data member is named Id, and the column is an
        /// auto-increment int left out of inserts, so a saved row gets its ID from the database.
        /// </summary>
        [DataMember(Name = "Id")]
        [OzA_Details_ControlTable("ID", Section = "Identification")]
        [OzA_SQLPrimaryColumn("id", IncludeInInsert = false, NotNull = true, Constraints = "AUTO_INCREMENT", DataType = OzDataType.Int)]
        public override string ID
        {
            get
            {
                return base.ID;
            }
            set
            {
                base.ID = value;
            }
        }

        /// <summary>
        /// Stored in _name; the not-empty validator applies to it, and it is the field offered as
        /// combo option text.
        /// </summary>
        [OzA_SQLColumn("name")]
        [DataMember]
        [OzA_ComboOption]
        [OzA_List("Country name")]
        [OzA_Form("Country name", Label = "Country name", Order = 0, GroupBox = "Identification")]
        [OzA_Order(Direction = OzOrderDirection.Descending)]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        public override string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        [OzA_SQLColumn("fullname")]
        [DataMember]
        [OzA_Form("Fullname", Label = "Full name", Order = 0, GroupBox = "Identification")]
        public string FullName
        {
            get;
            set;
        }

        [OzA_SQLColumn("code2")]
        [DataMember]
        [OzA_List("Code 2")]
        [OzA_Form("Code2", Label = "Code 2", Order = 0, GroupBox = "Identification")]
        public string Code2
        {
            get;
            set;
        }

        [OzA_SQLColumn("code3")]
        [DataMember]
        [OzA_List("Code 3")]
        [OzA_Form("Code3", Label = "Code 3", Order = 0, GroupBox = "Identification")]
        public string Code3
        {
            get;
            set;
        }

        [OzA_SQLColumn("currencysymbol")]
        [DataMember]
        [OzA_Form("CurrencySymbol", Label = "Currency symbol", Order = 0, GroupBox = "Identification")]
        public string CurrencySymbol
        {
            get;
            set;
        }

        [OzA_SQLColumn("currency")]
        [DataMember]
        [OzA_Form("Currency", Label = "Currency", Order = 0, GroupBox = "Identification")]
        [OzA_List("Currency")]
        public string Currency
        {
            get;
            set;
        }

        /// <summary>
        /// Returns null for an instance made by the parameterless constructor.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        public OzCountry()
        {
        }

        public OzCountry(string name)
        {
            Name = name;
        }

        /// <summary>
        /// FullName copies the English name and ID stays unset; for the United States region this
        /// gives Code2 US, Code3 USA and Currency USD.
        /// </summary>
        public OzCountry(RegionInfo ri)
        {
            Name = ri.EnglishName;
            FullName = Name;
            Code2 = ri.TwoLetterISORegionName;
            Code3 = ri.ThreeLetterISORegionName;
            CurrencySymbol = ri.CurrencySymbol;
            Currency = ri.ISOCurrencySymbol;
        }

        /// <summary>
        /// Uses the name as FullName and leaves both currency fields null, as every entry of the
        /// built-in country table does.
        /// </summary>
        public OzCountry(string name, string code2, string code3, string id)
        {
            Name = name;
            FullName = name;
            Code2 = code2;
            Code3 = code3;
            ID = id;
        }

        /// <summary>
        /// Same as above but with a separate full name, for example Bolivia with Plurinational
        /// State of Bolivia.
        /// </summary>
        public OzCountry(string name, string fullname, string code2, string code3, string id)
        {
            Name = name;
            FullName = fullname;
            Code2 = code2;
            Code3 = code3;
            ID = id;
        }
    }
}
