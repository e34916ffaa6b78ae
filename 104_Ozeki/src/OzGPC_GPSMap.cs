/*
 * Full-size vertical list that holds one map for a GPS connection. The map starts centred on the
 * current reading, or on fixed coordinates at zoom 18 when there is none. Each OnGPSDataReceived
 * event moves the stored centre and replaces the single marker. Dispose unsubscribes from the
 * connection and disposes the map.
 */
using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Web;

using Ozeki.Common;

namespace Ozeki
{
    public class OzGPC_GPSMap : OzGPC_List
    {
        private OzGPC_GoogleMap _map;
        private OzC_GPSBase _gps;

        public OzGPC_GPSMap(OzC_GPSBase g)
            : base()
        {
            this.Orientation = OzListItemType.Vertical;
            CSS.Box.Flex = "1";
            CSS.Box.Width = "100%";
            CSS.Box.Height = "100%";
            CSS.Box.MinHeight = "400px";
            CSSUpdate();
            _gps = g;
            _gps.OnGPSDataReceived += new EventHandler<OzGPSDataArgs>(Gps_OnGPSDataReceived);
            // Without a reading yet, the same fallback coordinates as the OzGPC_GoogleMap defaults
            // are used.
            if (_gps.CurrentPosition != null)
                _map = new OzGPC_GoogleMap(_gps.CurrentPosition.Latitude, _gps.CurrentPosition.Longitude, 18);
            else
                _map = new OzGPC_GoogleMap(51.508742, -0.120850, 18);

            Add<OzGPC_GoogleMap>(_map);
        }

        private void Gps_OnGPSDataReceived(System.Object sender, OzGPSDataArgs e)
        {
            if (_map == null)
                return;

            // The marker text uses the current culture, so a comma decimal separator yields values
            // like "48,1173;11,5167".
            double lat = e.Data.Latitude;
            double lng = e.Data.Longitude;
            // Updating the defaults affects later page renders, while SetSingleMarker updates open
            // browsers.
            _map.DefaultLatitude = lat;
            _map.DefaultLongitude = lng;
            OzLocationMarker mInfo = new OzLocationMarker(lat.ToString() + ";" + lng.ToString());
            mInfo.Name = _gps.Name;
            _map.SetSingleMarker(mInfo);
        }

        /// <summary>
        /// Disposal is checked again under SYNC so concurrent calls run it once. Unsubscribing
        /// stops the connection from calling in after disposal, and a null _map makes a late event
        /// return early.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (_gps != null)
                    _gps.OnGPSDataReceived -= new EventHandler<OzGPSDataArgs>(Gps_OnGPSDataReceived);

                if (_map != null)
                {
                    _map.Dispose();
                    _map = null;
                }

                base.Dispose();
            }
        }
    }
}
