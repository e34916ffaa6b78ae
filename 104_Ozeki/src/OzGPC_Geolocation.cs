/*
 * A hidden page component that gets the browser's position and passes it to OzFeatureGeo. It adds
 * Geolocation.js to the page head and registers DetectMyLocation with its own ID to run on load.
 * The position comes back as a client action with ca=location and lat, lon and acc values.
 * detectLocation parses these and stores them as the user position, and any missing or unparsable
 * value makes it drop the request without a trace.
 */
namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_Geolocation_Model), "Geolocation")]
    public class OzGPC_Geolocation : OzGPC
    {
        #region Properties

        public OzGPC_Geolocation_Model Model => base.Model as OzGPC_Geolocation_Model;

        #endregion

        #region Constructors

        public OzGPC_Geolocation()
        {
            OnLoad += $"DetectMyLocation({ID});";
        }

        #endregion
        
        #region OzGPCBase

        protected override System.Collections.Generic.List<OzHtmlHead> HeadElements()
        {
            System.Collections.Generic.List<OzHtmlHead> list = base.HeadElements();
            list.Add(new OzHtmlHead_Script("Geolocation.js"));
            return list;
        }

        /// <summary>
        /// The location is stored before base processing, and every client action, location or not,
        /// still reaches the base.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            detectLocation(request);

            base.OnClientActionReceived(request);
        }

        /// <summary>
        /// All five checks must pass, so partial or malformed data never overwrites the stored
        /// position. For example, ca=location, lat=47.5, lon=19.04, acc=30 calls
        /// UpdateUserPosition(47.5, 19.04, 30).
        /// </summary>
        private void detectLocation(OzHttpRequestParams r)
        {
            if (!r.RequestParamList.TryGetValue("ca", out string ca))
            {
                return;
            }

            if (ca != "location")
            {
                return;
            }

            if (!r.RequestParamList.TryGetValue("lat", out string lat))
            {
                return;
            }

            if (!r.RequestParamList.TryGetValue("lon", out string lon))
            {
                return;
            }

            if (!r.RequestParamList.TryGetValue("acc", out string acc))
            {
                return;
            }

            // Values are parsed with the invariant culture, matching the dot decimal separator
            // the client sends regardless of the server's culture.
            if (!double.TryParse(lat, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double dLat))
            {
                return;
            }

            if (!double.TryParse(lon, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double dLon))
            {
                return;
            }

            if (!double.TryParse(acc, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double dAcc))
            {
                return;
            }

            OzFeatureGeo.Instance.UpdateUserPosition(dLat, dLon, dAcc);
        }

        #endregion
    }
}
