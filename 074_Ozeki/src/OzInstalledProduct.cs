/*
 * Defines a persisted installed-product record and the single manager that stores it under
 * AppData/CRM/InstalledSoftwares. Each record holds a name plus version, a remote station ID, a
 * hardware ID and an install date. Attributes on each property choose its SQL column, its list
 * column and its section in the details view. Instance builds the manager lazily, and persistence
 * is configured inside the constructor, so it is in place before any caller receives the instance.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki {
    /// <summary>
    /// Manages serialization of OzInstalledProduct entities
    /// </summary>
    public class OzInstalledProductManager : OzItemManager<OzInstalledProduct> {
        static readonly object _sync = new object();
        static OzInstalledProductManager _instance;

        /// <summary>
        /// Holds a reference to the singleton instance of OzInstalledProductManager.
        /// </summary>
        public static OzInstalledProductManager Instance {
            get {
                // The outer check skips locking once the manager exists. The inner check stops two
                // threads that both passed the outer check from creating two managers.
                if( _instance == null ) {
                    lock( _sync ) {
                        if( _instance == null ) {
                            _instance = new OzInstalledProductManager();
                        }
                    }
                }

                return _instance;
            }
        }

        private OzInstalledProductManager() {
            // This runs before _instance is assigned, so the first caller already gets a
            // persistent manager.
            MakePersistent( "AppData", "CRM", "InstalledSoftwares", "InstalledSoftware_" );
        }
    }

    /// <summary>
    /// This is an installed Product which is installed and updated on a given plat form
    /// </summary>
    [OzA_SQLTable( "ozinstalledproduct" )]
    [OzA_NiceTypeName( "Installed prodeuct" )]
    [OzA_Icon( "OzIcon_business_and_people/090-tv.svg" )]
    [OzA_Description( "This is an installed product" )]
    [OzA_ListHeader( AddButtonVisible = OzVisibility.Hidden, RowClickBehaviour = OzEnum_RowClickBehaviour.Details )]
    [DataContract( Name = "OzInstalledProduct", Namespace = "Ozeki" )]
    public class OzInstalledProduct : OzManagedItemWithName {

        [OzA_SQLColumn( "nameplusversion", DataType = OzDataType.Varchar255 )]
        [OzA_List( "Software" )]
        [OzA_Details_ControlTable( "Software", Section = "Software" )]
        [DataMember]
        public string NamePlusVersion { get; set; }

        [OzA_SQLColumn( "stationid", DataType = OzDataType.Varchar255 )]
        [OzA_List( "Station ID" )]
        [OzA_Details_ControlTable( "Station ID", Section = "Computer" )]
        [DataMember]
        public string RemoteStationID { get; set; }

        /// <summary>
        /// Unlike its neighbours, this property has no DataMember, so data-contract serialization
        /// leaves it out while it is still mapped to an SQL column.
        /// </summary>
        [OzA_SQLColumn( "hardwareid", DataType = OzDataType.Varchar255 )]
        [OzA_List( "Hardware" )]
        [OzA_Details_ControlTable( "Hardware", Section = "Computer", Type = typeof( OzGPC_LabelShortened_Expand ) )]
        public string HardwareID { get; set; }

        [OzA_SQLColumn( "dateinstalled", DataType = OzDataType.DateTime )]
        [DataMember]
        [OzA_List( "Installed" )]
        public DateTime DateInstalled { get; set; }

        /// <summary>
        /// Initializes a new instance of the OzInstalledProduct class
        /// </summary>
        public OzInstalledProduct() {
            // Every new record starts stamped with the current time, so any other install time has
            // to be set explicitly after construction.
            DateInstalled = OzDateTime.Now;
        }
    }
}
