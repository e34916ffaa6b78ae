/*
 * Image element whose source is an MJPEG stream served through the shared stream filter. Each
 * instance registers a fresh GUID with the camera's current video channel and registers again on
 * every camera connect, then refreshes its source.
 */
using Ozeki.Media;

namespace Ozeki;

public class OzGPC_MJPEGVideoReceiver: OzGPC_Image {
    OzC_Camera _camera;
    readonly string _guid;
    /// <summary>
    /// Kept so that Unregister removes the same channel that was registered, even after the
    /// camera's channel has changed.
    /// </summary>
    IVideoSender _lastVideoChannel;

    public OzGPC_MJPEGVideoReceiver(OzC_Camera camera) {
        // With no camera nothing is registered and the GUID stays null.
        if (camera == null) return;
        _guid = System.Guid.NewGuid().ToString();
        _camera = camera;
        Register();
        _camera.OnConnected += _camera_OnConnected;
    }

    void _camera_OnConnected(object sender, OzConnEventArgs e) {
        Unregister();
        Register();
        RefreshStreamer();
    }

    void Register() {
        if(_camera == null) return;
        OzHttpRequestFilterStatic_MJPEGStream.Instance.Register(_guid, _camera.VideoChannel);
        _lastVideoChannel = _camera.VideoChannel;
    }

    void Unregister() {
        if (_camera == null) return;
        OzHttpRequestFilterStatic_MJPEGStream.Instance.Unregister(_guid, _lastVideoChannel);
    }

    public override void IndexB(OzHttpRequestParams requestParams) {
        Src = getSrc();
        base.IndexB(requestParams);
    }

    public void RefreshStreamer() {
        Src = getSrc();
        Alt = OzWebserverGui.Instance.GetBrowserRemoteURL() + getSrc();
        Refresh();
    }

    string getSrc() {
        // The random part gives each render a new URL, of the form /mjpeg/<guid>$<random>.jpg.
        return "/mjpeg/" + _guid + "$" + CyneTraStrings.RandomString() + ".jpg";
    }

    public override void Dispose() {
        if (IsDisposed) return;

        lock (SYNC) {
            if (IsDisposed) return;
            if (_camera != null)
                _camera.OnConnected -= _camera_OnConnected;
            Unregister();
        }
        base.Dispose();
    }
}
