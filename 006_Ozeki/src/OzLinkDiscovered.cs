using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// This class represents one discovered link to another node.
    /// The node might be still unknown
    /// </summary>
    [OzA_NiceTypeName("Discovered link")]
    [DataContract(Name = "OzLinkDiscovered", Namespace = "Ozeki")]
    [OzA_Icon("OzIcon_tech_support/016-antenna.svg")]
    [OzA_Description("This is a discovered link to another node in the chat network.")]
    public class OzLinkDiscovered : OzManagedItemWithName, IOzLogSource, IOzTabpageProvider
    {
        private String _remoteEndPoint;

        /// <summary>
        /// The other side node's full name
        /// </summary>
        [DataMember]
        [OzA_List("Remote Station ID", Type = typeof(OzGPC_StationID), Order = -9)]
        [OzA_Details_ControlTable("Station", Section = "Connection", Type = typeof(OzGPC_StationID))]
        public String RemoteStationID
        {
            // The station ID is stored as the item's ID, so setting it changes the item's
            // identity.
            get { return this.ID; }
            set { this.ID = value; }
        }

        /// <summary>
        /// The other side node's endpoint e.g. "tcp://ip-address:port"
        /// </summary>
        [DataMember]
        [OzA_List("Remote endpoint (Link)")]
        [OzA_Details_ControlTable("Link", Section = "Connection", Type = typeof(OzGPC_Label))]
        public String RemoteEndPoint { get; set; }

        /// <summary>
        /// Return a string that represents this discovered link.
        /// </summary>
        /// <returns>A string that represents this discovered link.</returns>
        public override string ToString()
        {
            StringBuilder out_text = new StringBuilder("Link");
            if (!String.IsNullOrEmpty(RemoteEndPoint))
            {
                out_text.Append(" (" + RemoteEndPoint + ") ");
            }
            return out_text.ToString();
        }

        /// <summary>
        /// Source of its dedicated log which accepts inner log records
        /// </summary>
        public OzLogSource LogSource
        {
            get { return this.M.LogSource; }
        }

        /// <summary>
        /// Initializes the corresponding log creating a registered and managed log source, and appending to it a memory log consumer. The log source is excluded from the system log.
        /// </summary>
        private void setupLogging()
        {
            // This is called from the parameterless constructor, so the name uses RemoteStationID
            // as it is at that point, before the two-argument constructor assigns stationID.
            this.M.LogSource = OzLogSource.Create(this.RemoteStationID + "_Discovery");
            OzLogConsumerMemCache.Create(this.M.LogSource);
            // The per-link events are kept in memory for the Events tab and do not go to the
            // system log.
            OzSystemLogger.ExcludeFromSyslog(this.M.LogSource);
        }

        [OzA_List("Details", Type = typeof(OzGPC_Button_Details), Order = 1000, SearchIgnore = true)]
        public OzManagedItem ButtonDetails
        {
            // It returns the item itself, so the Details button in the list opens this link.
            get { return this; }
        }

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            // The request parameters are not used; every caller gets the same Events tab.
            return GetTabsDefault();
        }

        protected List<OzProvidedTabPage> GetTabsDefault()
        {
            return new List<OzProvidedTabPage>(new[]
                {
                    createTab_Events()
                });
        }

        /// <summary>
        /// Creates and returns a tab displaying the events viewer.
        /// It provides the default implementation for GetTabs().
        /// </summary>
        /// <returns>
        /// A tab displaying the <c>Events viewer</c>.
        /// </returns>
        public OzProvidedTabPage createTab_Events()
        {
            OzGPC_Logviewer logViewer = new OzGPC_Logviewer(this.LogSource);
            return new OzProvidedTabPage("Events", logViewer, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false);
        }

        /// <summary>
        /// The constructor of the OzLinkDiscovered object.
        /// </summary>
        public OzLinkDiscovered()
        {
            // Logging is set up before any property is assigned.
            setupLogging();
        }

        /// <summary>
        /// The constructor of the OzLinkDiscovered object.
        /// </summary>
        /// <param name="stationID">The name of the remote station.</param>
        /// <param name="endpoint">The endpoint of the discovered link object.</param>
        public OzLinkDiscovered(string stationID, string endpoint) : this()
        {
            // The parameterless constructor runs first, so logging already exists when these are
            // set.
            RemoteStationID = stationID;
            RemoteEndPoint = endpoint;
        }

        /// <summary>
        /// Disposes the instance. 
        /// </summary>
        protected override void SafeDispose()
        {
           
        }

    }
}
