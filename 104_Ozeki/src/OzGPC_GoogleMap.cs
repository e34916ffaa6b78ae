/*
 * Server-side map control that renders a container and drives a browser map through functions in
 * GoogleMaps.js. The Markers list plus the default centre and zoom are the state used when the
 * page is first rendered through InitMap. Each marker method changes that list and then sends the
 * matching call to every open browser, so new and existing pages agree. Marker JSON and the marker
 * list pass through EscapeJsString before being placed inside single-quoted JavaScript strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using Ozeki.Common;

namespace Ozeki
{
    public class OzGPC_GoogleMap : OzGPC_Container
    {
        private const string GoogleMapsScript = "https://maps.googleapis.com/maps/api/js?sensor=false&v=3&libraries=geometry&key=YOUR_GOOGLE_MAPS_API_KEY";

        /// <summary>
        /// Sent with every marker call as well as at initial render.
        /// </summary>
        public int Zoom;
        public double DefaultLatitude;
        public double DefaultLongitude;
        public List<OzLocationMarker> Markers;

        /// <summary>
        /// The local script is added before the external map script.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            var bag = base.HeadElements();
            bag.Add(new OzHtmlHead_Script("GoogleMaps.js"));
            bag.Add(new OzHtmlHead_ScriptExternal(GoogleMapsScript));
            return bag;
        }

        public OzGPC_GoogleMap(double lat = 51.508742, double lng = -0.120850, int zoom = 18) : base()
        {
            this.Markers = new List<OzLocationMarker>();

            Zoom = zoom;
            DefaultLatitude = lat;
            DefaultLongitude = lng;

            CSS.Box.MinHeight = "400px";
            CSS.Box.Display = BoxDisplay.Block;
            CSS.Box.Width = "100%";
            CSS.Box.Flex = "1";
            CSSUpdate();
        }

        /// <summary>
        /// Doubles are written with the invariant culture, so the decimal point stays '.' whatever
        /// the server culture. An empty marker list is passed as ''.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            r.OnLoads.Add("InitMap('" + this.ID + "', " + CyneTraStrings.FromDoubleInvariant(DefaultLatitude) + ", " + CyneTraStrings.FromDoubleInvariant(DefaultLongitude) + ", " + Zoom.ToString() + ", '" + EscapeJsString(GetDefaultMarkers()) + "');");

            base.IndexB(r);
        }
        /// <summary>
        /// Clears the list so it holds only this marker. The browser call is sent even if Markers
        /// is null.
        /// </summary>
        public void SetSingleMarker(OzLocationMarker markerInfo)
        {
            if (markerInfo == null)
                return;

            if (Markers != null)
            {
                Markers.Clear();
                Markers.Add(markerInfo);
            }

            ExecuteInAllBrowsers("SetSingleMarker('" + this.ID + "', '" + EscapeJsString(OzSerialize.SerializeJsonToString(markerInfo)) + "', " + Zoom.ToString() + ");");
        }
        /// <summary>
        /// No duplicate check is done, so the same ID can be added twice.
        /// </summary>
        public void AddMarker(OzLocationMarker markerInfo)
        {
            if (markerInfo == null)
                return;

            if (Markers != null)
                Markers.Add(markerInfo);

            this.ExecuteInAllBrowsers("AddMarker('" + this.ID + "', '" + EscapeJsString(OzSerialize.SerializeJsonToString(markerInfo)) + "', " + Zoom.ToString() + ");");
        }
        /// <summary>
        /// Replaces the first marker with a matching ID. When the list exists but has no match,
        /// nothing is sent to browsers.
        /// </summary>
        public void UpdateMarker(OzLocationMarker markerInfo)
        {
            if (markerInfo == null)
                return;

            if (Markers != null)
            {
                OzLocationMarker marker = Markers.FirstOrDefault(x => x.ID == markerInfo.ID);
                if (marker == null)
                    return;

                int index = Markers.IndexOf(marker);
                if (index > -1)
                    Markers[index] = markerInfo;
            }

            ExecuteInAllBrowsers("UpdateMarker('" + this.ID + "', '" + EscapeJsString(OzSerialize.SerializeJsonToString(markerInfo)) + "', " + Zoom.ToString() + ");");
        }
        /// <summary>
        /// Removes the first marker with the matching ID. The browser call is sent whether or not a
        /// match was found.
        /// </summary>
        public void DeleteMarkerByID(OzLocationMarker markerInfo)
        {
            if (markerInfo == null)
                return;

            if (Markers != null)
            {
                OzLocationMarker toremove = Markers.FirstOrDefault(x => x.ID == markerInfo.ID);
                if (toremove != null)
                    Markers.Remove(toremove);
            }

            ExecuteInAllBrowsers("DeleteMarker('" + this.ID + "', '" + EscapeJsString(OzSerialize.SerializeJsonToString(markerInfo)) + "');");
        }

        public void ClearMarkers()
        {
            if (Markers != null)
                Markers.Clear();

            ExecuteInAllBrowsers("ClearMarkers('" + this.ID + "');");
        }

        /// <summary>
        /// Null or empty gives an empty string, which IndexB passes as ''.
        /// </summary>
        private string GetDefaultMarkers()
        {
            if (Markers == null || Markers.Count == 0)
                return string.Empty;

            return OzSerialize.SerializeJsonToString(Markers);
        }

        private static string EscapeJsString(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n").Replace("<", "\\u003C");
        }
    }
}
