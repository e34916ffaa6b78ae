/*
 * Shows a camera's newest thumbnail snapshot as a 96x96 icon, falling back to
 * streamer_background.png when none exists. The constructor queries the snapshot manager once. It
 * then listens for added snapshots and swaps in each new thumbnail of the same camera, with a
 * refresh. Dispose removes that listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_CameraThumbnail_Icon : OzGPC_Icon
    {
        protected OzC_Camera _camera;

        /// <summary>
        /// Set after the first SetIcon call, so the margin and background styles are applied only
        /// once.
        /// </summary>
        bool _cssInit;

        public OzGPC_CameraThumbnail_Icon(OzC_Camera camera) : base(camera.GetType(), false)
        {
            _camera = camera;
            _cssInit = false;

            Init();
            OzCameraSnapshot_Manager.Instance.OnItemAdded += Snapshot_OnItemAdded;
        }

        /// <summary>
        /// Overridable size hook, called by Init before the first icon is set.
        /// </summary>
        protected virtual void SetResolution()
        {
            Resolution(96, 96);
        }

        void Init()
        {
            if (_camera == null) return;
            SetResolution();

            List<OzCameraSnapshot> snaps = OzCameraSnapshot_Manager.Instance
                .Select()
                .Where(x => x.DeviceID == _camera.ID && x.IsThumbnail)
                .OrderByDescending(x => x.CreateDate)
                .Limit(1)
                .Query();

            if (snaps == null || snaps.Count == 0)
            {
                SetIcon(null);
                return;
            }

            SetIcon(snaps[0]);
        }

        /// <summary>
        /// Ignores snapshots of other cameras and non-thumbnails; hidden thumbnails from automatic
        /// capture still update the icon.
        /// </summary>
        void Snapshot_OnItemAdded(object sender, OzEventArgs<OzCameraSnapshot> e)
        {
            if (_camera == null) return;

            OzCameraSnapshot snap = e.Item;
            if (snap.DeviceID != _camera.ID) return;
            if(snap.IsThumbnail == false) return;

            SetIcon(snap, true);
        }

        void SetIcon(OzCameraSnapshot snapshot, bool isRefresh = false)
        {
            string iconPath;

            if (snapshot != null && !String.IsNullOrEmpty(snapshot.RelativePath))
            {
                iconPath = snapshot.RelativePath;
            }
            else
            {
                iconPath = "streamer_background.png";
            }

            if (_cssInit == false)
            {
                Image.CSS.Box.Margin = "auto";
                Image.CSSUpdate();

                CSS.Background.Background = "#1d1d1d";
                CSSUpdate();

                _cssInit = true;
            }

            DefaultIcon = iconPath;
            CreatePath();

            if (isRefresh)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Checked again inside the lock, so concurrent Dispose calls unsubscribe and dispose the
        /// base only once.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                OzCameraSnapshot_Manager.Instance.OnItemAdded -= Snapshot_OnItemAdded;
                base.Dispose();
            }
        }
    }
}
