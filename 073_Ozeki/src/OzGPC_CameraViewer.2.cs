/*
 * Web view of a camera's live stream: an inner list holds the MJPEG streamer image and a
 * fullscreen bar, and MJPEGStreamer.css and .js supply the client behaviour. When the camera
 * connects, a random token is stored. Each ajax update compares it with the token kept in the
 * user's session and, when they differ, makes the browser rerun InitStreamerSize once for that
 * session. Dispose unhooks the camera event.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_CameraViewer : OzGPC_List
    {
        OzC_Camera _myCamera;
        OzGPC_Container _fullScreenBar;

        /// <summary>
        /// Token set on each camera connect; it stays null until the first connect, which makes the
        /// resize check return at once.
        /// </summary>
        string _refreshNeeded;

        public OzGPC_MJPEGVideoReceiver Streamer;

        /// <summary>
        /// Toggles the StreamerFullscreenBarLocked class; reads false and ignores writes before the
        /// bar exists.
        /// </summary>
        public bool LockFullscreenBar
        {
            get
            {
                if (_fullScreenBar == null) return false;
                return _fullScreenBar.HasClass("StreamerFullscreenBarLocked");
            }
            set
            {
                if (_fullScreenBar == null) return;
                if (value)
                {
                    _fullScreenBar.AddClass("StreamerFullscreenBarLocked");
                }
                else
                {
                    _fullScreenBar.RemoveClass("StreamerFullscreenBarLocked");
                }
            }
        }

        /// <summary>
        /// The button's click script passes this viewer's ID, so the script targets the right
        /// streamer.
        /// </summary>
        OzGPC createFullscreenBar()
        {
            _fullScreenBar = new OzGPC_Container();
            _fullScreenBar.AddClass("StreamerFullscreenBar");
            OzGPC_Image fsScreen = new OzGPC_Image("Fullscreen_Icon.svg");
            fsScreen.JS.Script.InitScript(OzScriptType.OnClick, "ToggleStreamerFullScreen('" + ID + "');");
            fsScreen.AddClass("StreamFullscreenButton");
            _fullScreenBar.Content = fsScreen;
            return _fullScreenBar;
        }

        public ICamera Camera
        {
            get { return _myCamera.Camera; }
        }



        protected override List<OzHtmlHead> HeadElements()
        {
            var h = base.HeadElements();
            h.Add(new OzHtmlHead_CSS("MJPEGStreamer.css"));
            h.Add(new OzHtmlHead_Script("MJPEGStreamer.js"));
            return h;
        }

        /// <summary>
        /// The streamer is built before its OnLoad is set, since Streamer is null until
        /// createStreamer runs.
        /// </summary>
        public OzGPC_CameraViewer(OzC_Camera cCamera)
        {
            _myCamera = cCamera;
            _myCamera.OnConnected += _myCamera_OnConnected;
            setupCSS();

            createStreamerList();

            OnLoad = "InitStreamerFullscreen('" + ID + "');";
            Streamer.OnLoad = "InitMJPEGStreamer('" + ID + "');";
        }

        public override void Dispose()
        {
            if (_myCamera != null)
            {
                _myCamera.OnConnected -= _myCamera_OnConnected;
                _myCamera = null;
            }

            base.Dispose();
        }

        void setupCSS()
        {
            ItemDistance = "0";

            CSS.Box.Width = "100%";
            CSS.Box.Height = "100%";

            CSSUpdate();
        }

        void createStreamerList()
        {
            OzGPC_List streamerList = new OzGPC_List { ItemDistance = "0" };
            streamerList.AddClass("CameraStreamerList");
            streamerList.Add(createStreamer());
            streamerList.Add(createFullscreenBar());
            Add(streamerList);
        }

        OzGPC createStreamer()
        {
            Streamer = new OzGPC_MJPEGVideoReceiver(_myCamera);
            Streamer.CSS.Box.Margin = "auto";
            Streamer.CSSUpdate();
            Streamer.OnLoad += " InitStreamerSize('" + ID + "');";
            return Streamer;
        }

        void _myCamera_OnConnected(object sender, OzConnEventArgs e)
        {
            _refreshNeeded = CyneTraStrings.RandomIntString();
        }

        protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams r)
        {
            RefreshStreamScreenSize(r);
            base.IndexAjax_UpdateIfNeeded(r);
        }

        /// <summary>
        /// Example: after a reconnect sets a new token, the first ajax update of a session stores
        /// it and sends the resize script, and later updates find it equal and return. The session
        /// key is the viewer ID plus _RereshTag, so each viewer keeps its own token per session.
        /// </summary>
        void RefreshStreamScreenSize(OzHttpRequestParams r)
        {
            if (string.IsNullOrEmpty(_refreshNeeded)) return;
            string refreshTag;
            r.Session.TryGetPersistentSessionData(ID + "_RereshTag", out refreshTag);
            if (refreshTag == _refreshNeeded) return;
            r.Session.AddOrUpdatePersistentSessionData(ID + "_RereshTag", _refreshNeeded);
            r.Response.ExecuteInCurrentResponse("InitStreamerSize('" + ID + "');");
        }
    }
}
