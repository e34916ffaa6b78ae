/*
 * Page element that shows a camera's live MJPEG stream with a fullscreen toggle bar. The
 * constructor builds an inner list that holds the stream image and the bar, and wires browser-side
 * init calls from the included MJPEGStreamer files. Each camera connect sets a new random tag; on
 * the next ajax update, each session whose stored tag differs runs InitStreamerSize once, so the
 * browser resizes the stream after a reconnect.
 */
namespace Ozeki;

public class OzGPC_CameraViewer : OzGPC_List {

    public OzGPC_MJPEGVideoReceiver Streamer;
    OzC_Camera _myCamera;

    public Ozeki.Camera.ICamera Camera => _myCamera.Camera;

    protected override List<OzHtmlHead> HeadElements() {
        var list = base.HeadElements();
        list.Add(new OzHtmlHead_CSS("MJPEGStreamer.css"));
        list.Add(new OzHtmlHead_Script("MJPEGStreamer.js"));
        return list;
    }

    public OzGPC_CameraViewer(OzC_Camera cCamera) {
        _myCamera = cCamera;
        _myCamera.OnConnected += _myCamera_OnConnected;

        setupCSS();
        createStreamerList();

        // Scripts receive this element's ID to find it in the page.
        OnLoad = "InitStreamerFullscreen('" + ID + "');";
        Streamer.OnLoad = "InitMJPEGStreamer('" + ID + "');";
    }

    public override void Dispose() {
        if (_myCamera != null) {
            _myCamera.OnConnected -= _myCamera_OnConnected;
            _myCamera = null;
        }

        base.Dispose();
    }

    void setupCSS() {
        ItemDistance = "0";
        CSS.Box.Width = "100%";
        CSS.Box.Height = "100%";
        CSSUpdate();
    }

    void createStreamerList() {
        var ls = new OzGPC_List();
        ls.ItemDistance = "0";
        ls.AddClass("CameraStreamerList");
        ls.Add(createStreamer());
        ls.Add(createFullscreenBar());
        Add<OzGPC_List>(ls);
    }

    OzGPC createStreamer() {
        Streamer = new OzGPC_MJPEGVideoReceiver(_myCamera);
        Streamer.CSS.Box.Margin = "auto";
        Streamer.CSSUpdate();
        Streamer.OnLoad += " InitStreamerSize('" + ID + "');";
        return Streamer;
    }

    void _myCamera_OnConnected(object sender, OzConnEventArgs e) {
        // A new value always differs from what sessions stored, which forces one resize per
        // session.
        _refreshNeeded = CyneTraStrings.RandomIntString();
    }

    protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams r) {
        RefreshStreamScreenSize(r);
        base.IndexAjax_UpdateIfNeeded(r);
    }

    void RefreshStreamScreenSize(OzHttpRequestParams r) {
        // Stays null until the first connect, so nothing runs before then; the session key must
        // match the one written below.
        if (string.IsNullOrEmpty(_refreshNeeded)) return;

        r.Session.TryGetPersistentSessionData(ID + "_RereshTag", out var lastRefresh);

        // Tag is the same so there is no need to refresh.
        if (lastRefresh == _refreshNeeded) return;

        r.Session.AddOrUpdatePersistentSessionData(ID + "_RereshTag", _refreshNeeded);
        r.Response.ExecuteInCurrentResponse("InitStreamerSize('" + ID + "');");
    }

    string _refreshNeeded;


    #region Fullscreen bar:
    OzGPC_Container _fullScreenBar;

    /// <summary>
    /// The locked state lives only in the bar's CSS class; reads return false and writes are
    /// ignored before the bar exists.
    /// </summary>
    public bool LockFullscreenBar {
        get {
            if (_fullScreenBar == null) return false;
            return _fullScreenBar.HasClass("StreamerFullscreenBarLocked");
        }
        set {
            if (_fullScreenBar == null) return;
            if (value) {
                _fullScreenBar.AddClass("StreamerFullscreenBarLocked");
            }
            else {
                _fullScreenBar.RemoveClass("StreamerFullscreenBarLocked");
            }
        }
    }

    OzGPC createFullscreenBar() {
        _fullScreenBar = new OzGPC_Container();
        _fullScreenBar.AddClass("StreamerFullscreenBar");

        var fulscreenBtn = new OzGPC_Image("Fullscreen_Icon.svg");
        // Toggles fullscreen in the browser for this element's ID.
        fulscreenBtn.JS.Script.InitScript(OzScriptType.OnClick, "ToggleStreamerFullScreen('" + ID + "');");
        fulscreenBtn.AddClass("StreamFullscreenButton");

        _fullScreenBar.Content = fulscreenBtn;

        return _fullScreenBar;
    }
    #endregion
}
