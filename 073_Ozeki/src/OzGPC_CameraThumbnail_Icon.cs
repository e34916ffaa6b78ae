/*
 * Shows a camera's newest thumbnail snapshot as an icon and keeps it current. The constructor
 * loads the latest thumbnail from OzCameraSnapshot_Manager and then subscribes to its OnItemAdded
 * event, so each new thumbnail of the same camera replaces the image and refreshes the control.
 */
namespace Ozeki;

public class OzGPC_CameraThumbnail_Icon : OzGPC_Icon {
    protected OzC_Camera _camera;
    bool _cssInit;

    public OzGPC_CameraThumbnail_Icon(OzC_Camera camera) : base(camera.GetType(), false) {
        _camera = camera;
        _cssInit = false;
        Init();
        OzCameraSnapshot_Manager.Instance.OnItemAdded += Snapshot_OnItemAdded;
    }

    /// <summary>
    /// Called from the constructor through Init, so an override runs before the subclass's own
    /// constructor body.
    /// </summary>
    protected virtual void SetResolution() {
        Resolution(96, 96);
    }

    void Init() {
        if (_camera == null) return;
        SetResolution();

        // Get the last camera thumbnail icon.
        var thumbnails = OzCameraSnapshot_Manager.Instance.Select().Where(x => x.DeviceID == _camera.ID && x.IsThumbnail).OrderByDescending(x => x.CreateDate).Limit(1).Query();
        // With no thumbnail, the fallback background image is shown.
        if (thumbnails == null || thumbnails.Count == 0) {
            SetIcon(null);
            return;
        }
        SetIcon(thumbnails[0], false);
    }

    void Snapshot_OnItemAdded(object sender, OzEventArgs<OzCameraSnapshot> e) {
        if (_camera == null) return;
        var snapshot = e.Item;
        // Ignores snapshots of other devices and non-thumbnails, such as manual captures.
        if (snapshot.DeviceID != _camera.ID) return;
        if (!snapshot.IsThumbnail) return;
        SetIcon(snapshot, true);
    }

    void SetIcon(OzCameraSnapshot snapshot, bool isRefresh = false) {
        string icon;
        if (snapshot != null && !string.IsNullOrEmpty(snapshot.RelativePath)) {
            icon = snapshot.RelativePath;
        }
        else {
            icon = "streamer_background.png";
        }

        // Styling is applied on the first call only.
        if (!_cssInit) {
            Image.CSS.Box.Margin = "auto";
            Image.CSSUpdate();
            CSS.Background.Background = "#1d1d1d";
            CSSUpdate();
            _cssInit = true;
        }

        DefaultIcon = icon;
        CreatePath();
        // Refresh runs only for updates from OnItemAdded, not from Init.
        if (isRefresh) {
            Refresh();
        }
    }

    public override void Dispose() {
        if (IsDisposed) return;

        lock (SYNC) {
            if (IsDisposed) return;
            // The manager is a shared instance, so without detaching, its event would keep this
            // control reachable and still updating.
            OzCameraSnapshot_Manager.Instance.OnItemAdded -= Snapshot_OnItemAdded;
            base.Dispose();
        }
    }
}
