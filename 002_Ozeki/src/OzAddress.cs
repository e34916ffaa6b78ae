/*
 * Defines address records and the code around them: a simple attribute-mapped address form, the
 * main OzAddress entity with a Hungary-specific subclass, a singleton manager that persists
 * addresses and caches lookups by ID, a list control that renders one address, and a plain
 * geocoordinate value type. OzAddress keeps a country code and a resolved OzCountry in two backing
 * fields, and each property fills itself lazily from the other, resolving codes through
 * OzCountryManager's cache. The manager can only be reached through OzAddressManager.Instance,
 * because its constructor is private; that constructor sets up persistence and the ID cache before
 * any Cache call can run.
 */
using Ozeki;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki {
    #region OzAddressSimple

    /// <summary>
    /// Holds data only: each property takes its column name from its SQL attribute and its label
    /// and group from its form attribute, and the class has no behaviour of its own.
    /// </summary>
    public class OzAddressSimple {
        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("addressline1")]
        [OzA_Form("FullName", Label="Full name", Order=100, GroupBox="Address", Description="Please enter your name and your address.")]
        public string AddressLine1{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("addressline2")]
        [OzA_Form("CompanyName", Label="Company name", Order=110, GroupBox="Address")]
        public string AddressLine2{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("addressline3")]
        [OzA_Form("AddressLine3", Label="Address line 1", Order=120, GroupBox="Address")]
        public string AddressLine3{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("addressline4")]
        [OzA_Form("AddressLine4", Label="Address line 2", Order=130, GroupBox="Address")]
        public string AddressLine4{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("city")]
        [OzA_Form("City", Label="City", Order=140, GroupBox="Address")]
        public string City{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("state")]
        [OzA_Form("State", Type=typeof(OzGPC_TextBox), Order=150, Label="Region", CSSStyle = "width:120px", After = "(State/Province/County)", CSSAfter="font-size:12px", GroupBox="Address")]
        public string State {get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("country")]
        [OzA_Form("Country", Type=typeof(OzGPC_CountryList), Order=150, Label="Country", GroupBox="Address")]
        public string Country{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("zip")]
        [OzA_Form("Zip code", Type=typeof(OzGPC_TextBox), Order=160, CSSStyle="width:80px", Label="Postal code", GroupBox="Address")]
        public string ZipCode{ get; set;}
    }
    #endregion
    #region OzAddress_Hungary

    /// <summary>
    /// Extends the full OzAddress with four more columns; unlike the base class properties, these
    /// four carry no DataMember attribute.
    /// </summary>
    public class OzAddress_Hungary : OzAddress {
        [OzA_SQLColumn("district")]
        [OzA_Form("District", Type=typeof(OzGPC_TextBox), Label="District", GroupBox="Address")]
        public string District{ get; set;}

        [OzA_SQLColumn("stairway")]
        [OzA_Form("Stairway", Type=typeof(OzGPC_TextBox), Label="Stairway", GroupBox="Address")]
        public string StairWay{ get; set;}

        [OzA_SQLColumn("floor")]
        [OzA_Form("Floor", Type=typeof(OzGPC_TextBox), Label="Floor", GroupBox="Address")]
        public string Floor{ get; set;}

        [OzA_SQLColumn("door")]
        [OzA_Form("Door", Type=typeof(OzGPC_TextBox), Label="Door", GroupBox="Address")]
        public string Door{ get; set;}
    }
    #endregion
    #region OzAddressManager

    public class OzAddressManager : OzItemManager<OzAddress> {
        /// <summary>
        /// _sync guards only the creation of the singleton in Instance; CreateNextAddresssID locks
        /// on the manager instance instead.
        /// </summary>
        private static readonly object _sync = new object();
        /// <summary>
        /// Holds addresses already fetched by Cache, keyed by ID; nothing in this class removes or
        /// replaces an entry once it is added.
        /// </summary>
        private ConcurrentDictionary<string, OzAddress> CacheData;
        private static OzAddressManager _instance = null;

        /// <summary>
        /// Draws strings from CyneTraStrings.RandomIntString(7) until one is not already a key of
        /// the manager, then returns it. The lock stops two callers on this instance from running
        /// the check at the same time, but the method adds nothing, so the ID stays free until the
        /// caller stores an item under it.
        /// </summary>
        public string CreateNextAddresssID() {
            lock(this) {
                string ret = CyneTraStrings.RandomIntString(7);
                while (ContainsKey(ret))
                    ret = CyneTraStrings.RandomIntString(7);

                return ret;
            }
        }

        private void createIDCache() {
            CacheData = new ConcurrentDictionary<string, OzAddress>();
        }

        /// <summary>
        /// Returns the cached address for id, or else looks it up through the manager indexer and
        /// caches it. A null result is returned without being cached, so a later call tries the
        /// indexer again. If a concurrent call added the same id first, TryAdd keeps that entry,
        /// and this call still returns its own looked-up item.
        /// </summary>
        public OzAddress Cache(string id) {
            OzAddress cached;
            if (CacheData.TryGetValue(id, out cached))
                return cached;

            OzAddress item = this[id];
            if (item == null)
                return null;
            CacheData.TryAdd(id, item);
            return item;
        }

        /// <summary>
        /// Double-checked lazy creation: the unlocked null test avoids taking _sync after the first
        /// call, and the second test inside the lock stops two threads that both saw null from
        /// building two managers.
        /// </summary>
        public static OzAddressManager Instance {
            get {
                if (_instance == null) {
                    lock(_sync) {
                        if (_instance == null) {
                            _instance = new OzAddressManager();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// CacheData must be created here, because Cache dereferences it without a null check.
        /// </summary>
        private OzAddressManager(): base() {
            MakePersistent("AppData", "CRM", "Addresses", "Address_");
            createIDCache();
        }
    }
    #endregion

    [OzA_SQLTable("ozaddress", ReadIDFromDatabase=true)]
    [OzA_NiceTypeName("Address")]
    [OzA_Icon("OzAddFriend.svg")]
    [OzA_Description("This is an address record belonging to a customer.")]
    [OzA_ListHeader(AddButtonVisible=Ozeki.OzVisibility.Hidden, RowClickBehaviour=Ozeki.OzEnum_RowClickBehaviour.Details)]
    [System.Runtime.Serialization.DataContract(Name="OzAddress", Namespace="Ozeki")]
    public class OzAddress: OzManagedItemWithPowers {
        public const string Name_Mailing = "Mailing address";

        public const string Name_Billing = "Billing address";

        [System.Runtime.Serialization.DataMember(Name="Id")]
        [OzA_Details_ControlTable("ID", Section="Identification")]
        [OzA_SQLPrimaryColumn("id", DataType=OzDataType.Text, NotNull=true, Constraints="AUTO_INCREMENT", IncludeInInsert=false)]
        public override string ID {
            get {
                return base.ID;
            }
            set {
                base.ID = value;
            }
        }

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("name", DataType=OzDataType.Varchar255)]
        [OzA_Form("Name", Label="Name", Order=10, GroupBox="Address")]
        public string Name{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("addressfullname", DataType=OzDataType.Varchar255)]
        [OzA_Form("AddressFullName", Label="Address full name", Order=10, GroupBox="Address")]
        public string AddressFullName{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("addresssuplementaryname", DataType=OzDataType.Varchar255)]
        [OzA_Form("AddressSupplementaryName", Label="Address supplementary name", Order=20, GroupBox="Address")]
        public string  AddressSupplementaryName{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("housenumberorname", DataType=OzDataType.Varchar255)]
        [OzA_Form("House number or name", Type=typeof(OzGPC_TextBox), Label="Street number", GroupBox="Address")]
        public string HouseNumberOrName{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_SQLColumn("street", DataType=OzDataType.Text )]
        [OzA_Form("Street", Type=typeof(OzGPC_TextBox), Label="Street name", GroupBox="Address", Popup="Required.")]
        public string Street{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_SQLColumn("city")]
        [OzA_Form("City", Label="City", GroupBox="Address", Popup="Required.")]
        public string City{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("zip", DataType=OzDataType.Int)]
        [OzA_Form("ZipCode", Type=typeof(OzGPC_TextBox), Label="Postal code", GroupBox="Address", Popup="Required. The value should be between 4 and 10 characters long.")]
        public string ZipCode{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("region", DataType=OzDataType.Varchar255)]
        [OzA_Form("Region", Type=typeof(OzGPC_TextBox), Label="Region", After="(optional)", GroupBox="Address")]
        public string Region{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("regioncode", DataType=OzDataType.Int)]
        [OzA_Form("RegionCode", Type=typeof(OzGPC_TextBox), Label="Region code", After="(optional)", GroupBox="Address")]
        public string RegionCode{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("countryname")]
        public string CountryName{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("countrycode", DataType=OzDataType.Int )]
        public string CountryCode {
            // When no code is stored, the getter derives the code from the resolved country's
            // Code3 and keeps it, so later reads skip the country. When neither field is set, it
            // returns null.
            get {
                if (!string.IsNullOrEmpty(_countryCode))
                    return _countryCode;

                if (_country == null)
                    return null;

                _countryCode = _country.Code3;
                return _countryCode;
            }
            // The code is stored first. A non-empty code also replaces _country by resolving it
            // through OzCountryManager's cache. A null or empty code leaves _country as it was, so
            // the next read derives the code again from that earlier country.
            set {
                _countryCode = value;

                if (string.IsNullOrEmpty(value))
                    return;

                _country = OzCountryManager.Instance.Cache(_countryCode);
            }
        }

        string _countryCode;

        OzCountry _country;

        [OzA_Form("Country", Type=typeof(OzGPC_CountryCombo), Label="Country", GroupBox="Address", CSSStyle="width:200px")]
        public OzCountry Country {
            // Resolves lazily from _countryCode through the country cache and keeps the result; if
            // the cache returns null, the next read tries again.
            get {
                if (_country != null)
                    return _country;

                if (string.IsNullOrEmpty(_countryCode))
                    return null;

                _country = OzCountryManager.Instance.Cache(_countryCode);
                return _country;
            }
            // Setting null clears _country but keeps _countryCode, so the getter resolves the
            // country from that code again on the next read. A non-null country overwrites the
            // code with its Code3.
            set {
                _country = value;

                if (value == null)
                    return;

                _countryCode = _country.Code3;
            }
        }

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("addressline1", DataType=OzDataType.Varchar255)]
        [OzA_Form("AddressLine1", Label="Address line 1", Order=100, GroupBox="Address", CSSStyle="margin-top: 20px;", CSSLabel="margin-top: 20px;"
        )]
        public string AddressLine1 {
            get {
                return _AddressLine1;
            }
            set {
                _AddressLine1 = value;
            }
        }

        string _AddressLine1;

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("addressline2", DataType=OzDataType.Varchar255)]
        [OzA_Form("AddressLine2", Label="Address line 2", Order=100, GroupBox="Address")]
        public string AddressLine2{ get; set; }

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("addressline3", DataType=OzDataType.Varchar255)]
        [OzA_Form("AddressLine3", Label="Address line 3", Order=100, GroupBox="Address")]
        public string AddressLine3{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("addressline4", DataType=OzDataType.Varchar255)]
        [OzA_Form("AddressLine4", Label="Address line 4", Order=100, GroupBox="Address")]
        public string AddressLine4{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("addressline5", DataType=OzDataType.Varchar255)]
        [OzA_Form("AddressLine5", Label="Address line 5", Order=100, GroupBox="Address")]
        public string AddressLine5{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("addressline6", DataType=OzDataType.Varchar255)]
        [OzA_Form("AddressLine6", Label="Address line 6", Order=100, GroupBox="Address")]
        public string AddressLine6{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("longitue", DataType=OzDataType.Int )]
        public string Latitude{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("latitude", DataType=OzDataType.Int )]
        public string Longitude{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("accuracy", DataType=OzDataType.Int )]
        public string Accuracy{ get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("timezone", DataType=OzDataType.Int )]
        public string TimeZone{ get; set;}

        /// <summary>
        /// Attaches OzPowerEntityHistory as the one power this override creates, and it does not
        /// call the base method.
        /// </summary>
        protected override void CreatePowers() {
            CreatePower(typeof(OzPowerEntityHistory));
        }

        /// <summary>
        /// Joins only the non-empty parts, each with its own trailing separator. For example,
        /// HouseNumberOrName "12", Street "Main St", City "Springfield" and no region or country
        /// give "12 Main St, Springfield, " with the trailing comma and space kept.
        /// </summary>
        public override string ToString() {
            StringBuilder addressBuilder = new StringBuilder();

            if (!string.IsNullOrEmpty(HouseNumberOrName))
                addressBuilder.Append(HouseNumberOrName + " ");

            if (!string.IsNullOrEmpty(Street))
                addressBuilder.Append(Street + ", ");

            if (!string.IsNullOrEmpty(City))
                addressBuilder.Append(City + ", ");

            if (!string.IsNullOrEmpty(Region))
                addressBuilder.Append(Region + ", ");

            // Reading Country here may trigger a cache lookup from the stored code; Country.Name
            // is appended last, with no separator after it.
            if (Country != null)
                addressBuilder.Append(Country.Name);

            return addressBuilder.ToString();
        }
    }

    /// <summary>
    /// Renders one address as a bordered, fixed-width, non-wrapping list of two labels.
    /// </summary>
    public class OzGPC_AddressDisplay : OzGPC_List {
        private OzAddress _address;

        /// <summary>
        /// Only the address reference is kept, and its fields are read each time IndexB runs, so
        /// edits made after construction show on the next render.
        /// </summary>
        public OzGPC_AddressDisplay(OzAddress address) : base() {
            _address = address;

            ItemDistance = "0px";
            CSS.Border.Border = "1px solid #cecece";
            CSS.Box.Width = "300px";
            CSS.Text.WhiteSpace = TextWhiteSpace.Nowrap;
            CSSUpdate();

            CSSUpdate();
        }

        public override void IndexB(OzHttpRequestParams r) {
            // Clearing first makes each render rebuild the two labels instead of adding to those
            // from an earlier call: a grey full-width header with the address Name, then the
            // ToString text.
            Clear();

            OzGPC_Label l = new OzGPC_Label(_address.Name);
            l.CSS.Background.ColorStr = "#c7c7c7";
            l.CSS.Box.Width = "100%";
            l.CSSUpdate();
            Add(l);

            OzGPC_Label al = new OzGPC_Label(_address.ToString());
            Add(al);
        }
    }

    [System.Runtime.Serialization.DataContract(Name="OzGeoCoordinates", Namespace="Ozeki")]
    public class OzGeoCoordinates {
        [System.Runtime.Serialization.DataMember]
        public double Latitude { get; set; }

        [System.Runtime.Serialization.DataMember]
        public double Longitude { get; set; }

        [System.Runtime.Serialization.DataMember]
        public double Accuracy { get; set; }

        /// <summary>
        /// An instance built this way reads as 0 x 0 with zero accuracy.
        /// </summary>
        public OzGeoCoordinates() {
            Latitude = 0;
            Longitude = 0;
            Accuracy = 0;
        }

        public OzGeoCoordinates(double latitude, double longitude, double accuracy) {
            Latitude  = latitude;
            Longitude = longitude;
            Accuracy  = accuracy;
        }

        /// <summary>
        /// Accuracy is left out, and each number is formatted with the current culture; for
        /// example, 47.5 and 19.04 give "47.5 x 19.04" where the decimal separator is a dot.
        /// </summary>
        public override string ToString() {
            return Latitude.ToString() + " x " + Longitude.ToString();
        }
    }
}
