/*
 * Records product downloads as a kind of activity. The singleton manager below keeps these records
 * apart from plain activities, under its own persistence names. Each record adds hardware,
 * station, IP, user-agent and product fields to the inherited date, account and action fields. In
 * its list view the add button is hidden and a row click opens a preview.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    public class OzActivityDownloadProductManager : OzItemManager<OzActivityDownloadProduct>
    {
        static readonly object _sync = new object();
        static OzActivityDownloadProductManager _instance;
        /// <summary>
        /// The same double-checked lazy singleton as the other managers; the lock is taken only
        /// while the instance is still null.
        /// </summary>
        public static OzActivityDownloadProductManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzActivityDownloadProductManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzActivityDownloadProductManager() : base()
        {
            this.MakePersistent(
                "AppData", "CRM", "Activities", "DownloadProduct", "Activity_");
        }
    }

    [OzA_NiceTypeName("Downloaded product")]
    [DataContract(Name = "OzActivityDownloadProduct", Namespace = "Ozeki")]
    [OzA_ListHeader(AddButtonVisible = OzVisibility.Hidden,
        RowClickBehaviour = OzEnum_RowClickBehaviour.Preview)]
    public class OzActivityDownloadProduct : OzActivity
    {

        [DataMember]
        [OzA_List("Hardware")]
        public string HardwareID { get; set; }
        
        [DataMember]
        [OzA_List("Station")]
        public string P2PStationID { get; set; }

        [DataMember]
        [OzA_List("IP")]
        public string IPAddress { get; set; }

        [DataMember]
        [OzA_List("User-agent")]
        public string UserAgent { get; set; }

        [DataMember]
        [OzA_List("Product name")]
        public string ProductName { get; set; }

        [DataMember]
        [OzA_List("Product version")]
        public string ProductVersion { get; set; }

        /// <summary>
        /// Null fields concatenate as empty text: ProductName "P", ProductVersion "1", HardwareID
        /// "H" and a null IPAddress give "Product download P 1 for H at ".
        /// </summary>
        public override string ToString()
        {
            return "Product download " + ProductName + " " + ProductVersion + " for "
                + HardwareID + " at " +  IPAddress;
        }
    }
}
