/*
 * A map test form bound to one Google Map connection that mirrors its marker store as it changes.
 * The constructor subscribes to the store's added, deleted and updated events, and Dispose
 * unsubscribes them. The configured zoom is read again before a marker is added or updated. On a
 * full page render IndexB reloads all stored markers first, so a fresh page shows the current set.
 */
namespace Ozeki
{
    public class OzGPC_GoogleMapConnection : OzGPC_GoogleMap
    {
        #region Fields

        private OzC_GoogleMap _googleMap;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The base arguments are the initial map values; UpdateZoom then applies the connection's
        /// configured zoom level.
        /// </summary>
        public OzGPC_GoogleMapConnection(OzC_GoogleMap googleMap) : base(51.508742, -0.12085, 18)
        {
            _googleMap = googleMap;

            UpdateZoom();

            _googleMap.Markers.OnItemAdded += Markers_OnItemAdded;
            _googleMap.Markers.OnItemDeleted += Markers_OnItemDeleted;
            _googleMap.Markers.OnItemUpdated += Markers_OnItemUpdated;
        }

        #endregion Constructors

        #region Update

        private void Markers_OnItemAdded(object sender, OzEventArgs<OzLocationMarker> e)
        {
            UpdateZoom();
            AddMarker(e.Item);
        }

        /// <summary>
        /// Deletion only removes the marker and leaves the zoom unchanged.
        /// </summary>
        private void Markers_OnItemDeleted(object sender, OzEventArgs<OzLocationMarker> e)
        {
            DeleteMarkerByID(e.Item);
        }

        private void Markers_OnItemUpdated(object sender, OzEventArgs<OzLocationMarker> e)
        {
            UpdateZoom();
            UpdateMarker(e.Item);
        }

        #endregion Update

        /// <summary>
        /// Does nothing without a connection, and assigns Zoom only when the configured value
        /// differs.
        /// </summary>
        private void UpdateZoom()
        {
            if (_googleMap == null)
            {
                return;
            }

            int newZoomConfig = _googleMap.Config.ZoomLevel;

            if (newZoomConfig != Zoom)
            {
                Zoom = newZoomConfig;
            }
        }

        #region Index

        /// <summary>
        /// The marker list is replaced from the store on every render before the base builds the
        /// page.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            if (_googleMap != null)
            {
                Markers = _googleMap.Markers.Select().Query();
            }

            base.IndexB(r);
        }

        #endregion Index

        #region Overridden

        /// <summary>
        /// Double-checked under SYNC so the handlers are removed only once. Without removing them,
        /// the connection's marker store would keep referencing and calling into a disposed form.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                if (_googleMap != null)
                {
                    _googleMap.Markers.OnItemAdded -= Markers_OnItemAdded;
                    _googleMap.Markers.OnItemDeleted -= Markers_OnItemDeleted;
                    _googleMap.Markers.OnItemUpdated -= Markers_OnItemUpdated;
                }

                base.Dispose();
            }
        }

        #endregion Overridden
    }
}
