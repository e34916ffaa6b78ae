/*
 * Keeps a persistent list of map location markers for a chat-style outbound connection and changes
 * that list from incoming message text. In picks a route from the first lowercased word of the
 * message. The add, delete, clear and geocode commands edit Markers directly. Any other text is
 * tried as a "latitude;longitude" position report from its sender, and if that fails it goes to
 * the base chat handling. Markers and the detection log cache are built on first access. The test
 * form OzGPC_GoogleMapConnection listens to the Markers events to redraw the map, SafeDispose
 * clears and disposes the markers, and uninstall disposes the log cache.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Google Map")]
    [OzA_Icon("GoogleMaps_TypeIcon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please specify a name and configure your Google Map connection.")]
    [OzA_Description("Using this connection allows you to place markers on a Google Map based on coordinates or a valid location string.")]
    [DataContract(Name = "OzC_GoogleMap", Namespace = "Ozeki")]
    public class OzC_GoogleMap : OzC_Chat, IOzTestFormProvider, IOzDetectionLogProvider_C
    {
        #region Fields

        /// <summary>
        /// Backing store for Markers; null until the property is first read.
        /// </summary>
        private OzItemManager<OzLocationMarker> _markers;
        /// <summary>
        /// Backing store for DetectionLogCache; DisposeLogCache sets it back to null, so a later
        /// read builds a new cache.
        /// </summary>
        private OzDetectionLogCache _detectionLogCache;

        #endregion Fields

        #region Properties

        /// <summary>
        /// The connection only sends outward; the map has no incoming side.
        /// </summary>
        public override OzConnectionMode ConnectionMode => OzConnectionMode.Out;

        public OzItemManager<OzLocationMarker> Markers
        {
            get
            {
                if (_markers != null)
                {
                    return _markers;
                }

                _markers = new OzItemManager<OzLocationMarker>();
                // Persistence is keyed on this connection's ID, so markers of different map
                // connections stay apart and ID needs to be set before Markers is first read.
                _markers.MakePersistent("Communication", "ConnectionDetails", ID, "Markers_" + ID, "markers_");

                return _markers;
            }
        }

        /// <summary>
        /// Re-types the base Config; because of the as cast, the getter returns null if the base
        /// holds some other config type.
        /// </summary>
        public new OzConf_OfGoogleMap Config
        {
            get
            {
                return base.Config as OzConf_OfGoogleMap;
            }
            set
            {
                base.Config = value;
            }
        }

        #endregion Properties

        #region Configuration

        /// <summary>
        /// The new config gets ZoomLevel 8 from its constructor.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_OfGoogleMap();
        }

        #endregion Configuration

        #region PerformConnect | PerformDisconnect

        /// <summary>
        /// No remote link is opened; connecting only reports the connected state.
        /// </summary>
        protected override void PerformConnect()
        {
            CallOnConnected();
        }

        /// <summary>
        /// Disconnecting likewise only reports the state change.
        /// </summary>
        protected override void PerformDisconnect()
        {
            CallOnDisconnected();
        }

        #endregion PerformConnect

        #region Log Cache

        /// <summary>
        /// Exposes this connection as the detection log provider, so the Log section lists the GPS
        /// reports recorded by handleIncomingGPSData.
        /// </summary>
        [OzA_Details_ControlTable("DetectionLog", Section = "Log", Order = 1000, Type = typeof(OzGPC_DetectionLog), LabelVisibility = OzVisibility.VisibleOnCondition)]
        public IOzDetectionLogProvider_C DetectionLog
        {
            get
            {
                return this;
            }
        }

        public OzDetectionLogCache DetectionLogCache
        {
            get
            {
                if (_detectionLogCache != null)
                {
                    return _detectionLogCache;
                }

                _detectionLogCache = new OzDetectionLogCache(this);

                return _detectionLogCache;
            }
        }

        #endregion Log Cache

        #region PerformIn

        /// <summary>
        /// The lowercased, trimmed text is used only to pick the command and read its tokens, while
        /// the original text is passed on for log messages and geocode addresses. For example, "Add
        /// 47.5 19.04" splits into ["add", "47.5", "19.04"] and goes to caseOfAddMarker. Splitting
        /// on a single space means "add  1 2" gives an empty parameters[1].
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            string messageTextLow = task.Message.Text.ToLowerInvariant().Trim();
            string messageText = task.Message.Text;
            string[] parameters = messageTextLow.Split(' ');

            if (parameters.Length == 0)
            {
                return OzProcResult.FAIL;
            }

            switch (parameters[0])
            {
                case "add":
                    return caseOfAddMarker(messageText, parameters);

                case "delete":
                    return caseOfDeleteMarker(messageText, parameters);

                case "clear":
                    return caseOfClearMap();

                case "geocode":
                    return caseOfGeocodeRequest(messageText);

                default:

                    // Text that is not a command is tried as a position report. Only a report that
                    // fails to parse falls through to the base chat handling.
                    if (handleIncomingGPSData(task.Message))
                    {
                        return OzProcResult.Success;
                    }

                    break;
            }

            return base.In(task);
        }

        #region Functions

        /// <summary>
        /// A missing or invalid coordinate returns FAIL and stores nothing; otherwise the marker is
        /// added even if one already sits at that spot.
        /// </summary>
        private OzProcResult caseOfAddMarker(string text, string[] parameters)
        {
            OzLocationMarker info = GetMarkerInfo(text, parameters);

            if (info == null)
            {
                return OzProcResult.FAIL;
            }

            OzLogger.Log(LogSource, LogLevel.Debug, "Adding marker at: '" + info.ToString() + "'");

            Markers.Add(info);

            return OzProcResult.Success;
        }

        /// <summary>
        /// Returns Success even when no stored marker matches the given coordinates.
        /// </summary>
        private OzProcResult caseOfDeleteMarker(string text, string[] parameters)
        {
            OzLocationMarker info = GetMarkerInfo(text, parameters);

            if (info == null)
            {
                return OzProcResult.FAIL;
            }

            OzLogger.Log(LogSource, LogLevel.Debug, "Deleting markers at coordinates: " + info.ToString());

            // Matching compares strings, not numbers, so a marker is removed only if its
            // LocationString equals info.ToString() exactly.
            var list = Markers.Select().Where(x => x.LocationString == info.ToString()).Query();
            Markers.Remove(list);

            return OzProcResult.Success;
        }

        /// <summary>
        /// Treats text such as "47.1;19.2" as a position report from its sender. Each sender ID
        /// gets one marker, which is created on its first report and moved on later ones, and every
        /// accepted report is logged. It returns false, meaning the message was not handled, when
        /// there is no sender ID or when the first two parts don't parse as invariant doubles. For
        /// example, FromAddress "car1@x" with text "47.1;19.2" creates a marker with ID "car1@x"
        /// and Name "car1".
        /// </summary>
        private bool handleIncomingGPSData(OzMessage message)
        {
            string id = message.FromConnection;
            string test = message.Text;

            // FromAddress wins over FromConnection whenever it is set.
            if (!string.IsNullOrEmpty(message.FromAddress))
            {
                id = message.FromAddress;
            }

            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            // Any parts after the second are ignored.
            string[] data = test.Split(';');

            if (data.Length < 2)
            {
                return false;
            }

            if (!CyneTraStrings.TryToDoubleInvariant(data[0], out double latitude) || !CyneTraStrings.TryToDoubleInvariant(data[1], out double longitude))
            {
                return false;
            }

            // The sender ID is the marker identity, which lets a repeated report move the existing
            // marker.
            OzLocationMarker marker = Markers.FirstOrDefault(x => x.ID == id);

            if (marker == null)
            {
                marker = new OzLocationMarker(latitude + ";" + longitude);
                marker.ID = id;
                // The name is the text before the first '@'; an ID without '@' is used whole.
                marker.Name = id.Split('@')[0];

                // If an icon named "Satellite" is registered, it is used and the name is shown;
                // otherwise the marker keeps its default icon and name setting.
                OzLocationMarkerIcon icon = OzLocationMarkerIcon_Manager.Instance.FirstOrDefault(x => x.Name == "Satellite");

                if (icon != null)
                {
                    marker.ShowName = true;
                    marker.Icon = icon;
                }

                Markers.Add(marker);
            }
            else
            {
                // The existing marker is changed in place and passed to UpdateItem rather than
                // added again, which keeps one entry per sender.
                marker.LocationString = latitude + ";" + longitude;
                Markers.UpdateItem(marker);
            }

            // Each accepted report adds a "name lat;lon" entry to the detection log.
            OzDetectionLog log = new OzDetectionLog(marker.Name + " " + marker.LocationString);
            DetectionLogCache.Add(log);

            return true;
        }

        /// <summary>
        /// Converts parameters into a location marker and returns it.
        /// </summary>
        private OzLocationMarker GetMarkerInfo(string text, string[] parameters)
        {
            // Needs the command word plus two coordinate tokens; any tokens after these are
            // ignored.
            if (parameters.Length < 3)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Invalid parameter count in message: " + text);
                return null;
            }

            string xLat = parameters[1];
            string xLon = parameters[2];

            // OzLocationMarker decides validity: it is built from "lat;lon", and ValidCoordinates
            // accepts or rejects it.
            OzLocationMarker info = new OzLocationMarker(xLat + ";" + xLon);

            if (!info.ValidCoordinates)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Invalid latitude or longitude parameter in message: " + text);
                return null;
            }

            return info;
        }

        /// <summary>
        /// Removes every stored marker and skips Remove when the list is empty. Clearing an empty
        /// map still succeeds.
        /// </summary>
        private OzProcResult caseOfClearMap()
        {
            OzLogger.Log(LogSource, LogLevel.Debug, "Clearing Google Map...");

            var list = Markers.Select().Query();

            if (list.Count > 0)
            {
                Markers.Remove(list);
            }

            return OzProcResult.Success;
        }

        /// <summary>
        /// The address keeps its original case. For example, "geocode Main Street 5" becomes the
        /// location string "Main Street 5". The marker is stored with that text as its location,
        /// and no lookup happens here.
        /// </summary>
        private OzProcResult caseOfGeocodeRequest(string text)
        {
            string locationString = text;

            if (locationString.StartsWith("geocode"))
            {
                // 7 is the length of "geocode".
                locationString = locationString.Substring(7).Trim();
            }

            // A bare "geocode" with no address fails.
            if (string.IsNullOrEmpty(locationString))
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Invalid parameter count in geocode request.");
                return OzProcResult.FAIL;
            }

            OzLogger.Log(LogSource, LogLevel.Debug, "Requesting geocode for address: " + locationString);
            OzLocationMarker info = new OzLocationMarker(locationString);

            Markers.Add(info);

            return OzProcResult.Success;
        }

        #endregion Functions

        #endregion PerformIn

        #region GetHelpMsg

        /// <summary>
        /// Extends the base chat help with the four map commands, formatted as HTML lines.
        /// </summary>
        public override string GetHelpMsg()
        {
            StringBuilder sb = new StringBuilder(base.GetHelpMsg());
            sb.Append("<B>add (latitude) (longitude)</B> - add new marker<BR>\r\n");
            sb.Append("<B>delete (latitude) (longitude)</B> - delete marker at position<BR>\r\n");
            sb.Append("<B>clear</B> - clear map<BR>\r\n");
            sb.Append("<B>geocode (address)</B> - add marker based on an address if possible<BR>\r\n");

            return sb.ToString();
        }

        #endregion GetHelpMsg

        #region Test

        protected override void CreatePowers()
        {
            base.CreatePowers();
        }

        /// <summary>
        /// After the base tabs come a Locations tab that administers this connection's markers, an
        /// Icons tab for the shared icon manager, and then the power tabs.
        /// </summary>
        public override System.Collections.Generic.List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            var list = base.GetTabs(r);
            OzProvidedTabPage markerTab = new OzProvidedTabPage("Locations", Markers.Admin(OzEntityDescription.Get<OzLocationMarker>()), "events.svg", OzVisibility.VisibleOnCondition, "OzBlueControlButton OzControlButton", false);
            OzProvidedTabPage iconTab = new OzProvidedTabPage("Icons", OzLocationMarkerIcon_Manager.Instance.Admin(), "events.svg", OzVisibility.VisibleOnCondition, "OzBlueControlButton OzControlButton", false);

            list.Add(markerTab);
            list.Add(iconTab);
            list.AddRange(PowerHost.GetPowerTabs(r));

            return list;
        }

        /// <summary>
        /// The test form is a live map bound to this connection's markers.
        /// </summary>
        public override OzGPC GetTestGPC()
        {
            return new OzGPC_GoogleMapConnection(this);
        }

        /// <summary>
        /// Sealed, so subclasses hook into load or create through PerformInitLoadedOrCreated3.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            PerformInitLoadedOrCreated3(createAction);
        }

        protected virtual void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
        }

        #endregion Test

        #region Uninstall

        /// <summary>
        /// The log cache is disposed after the base uninstall; markers are handled in SafeDispose.
        /// </summary>
        protected override void PerformUninstall()
        {
            base.PerformUninstall();

            DisposeLogCache();
        }

        #endregion Uninstall

        #region Overridden

        /// <summary>
        /// Markers are cleared and disposed before base disposal runs.
        /// </summary>
        protected override void SafeDispose()
        {
            disposeMarkers();

            base.SafeDispose();
        }

        private void disposeMarkers()
        {
            if (Markers == null)
            {
                return;
            }

            Markers.Clear();
            Markers.Dispose();
        }

        /// <summary>
        /// Clearing the field lets DetectionLogCache build a fresh cache if it is used again.
        /// </summary>
        private void DisposeLogCache()
        {
            if (_detectionLogCache == null)
            {
                return;
            }

            _detectionLogCache.Dispose();
            _detectionLogCache = null;
        }

        #endregion Overridden
    }
}
