using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// MJPEGStreaming gui render engine
    /// </summary>
    public class OzGPC_MJPEGStreamerBase : OzGPC_List
    {
        /// <summary>
        /// Image shown in gui
        /// </summary>
        public OzGPC_Image Image;

        /// <summary>
        /// Container which contains the fullscreen button and the functionality for it
        /// </summary>
        private OzGPC_Container _fullScreenBar;

        /// <summary>
        /// Function that gets the html including elements for js and css files
        /// </summary>
        /// <returns>list of html head elements</returns>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> result = base.HeadElements();
            result.Add(new OzHtmlHead_CSS("MJPEGStreamer.css"));
            result.Add(new OzHtmlHead_Script("MJPEGStreamer.js"));
            return result;
        }

        /// <summary>
        /// Source of the image
        /// </summary>
        public string Src
        {
            get {
                 return Image == null ? string.Empty : Image.Src;
            }
            set {
                if (Image != null)
                {
                    Image.Src = value;
                }
            }
        }

        /// <summary>
        /// Is running
        /// </summary>
        public bool IsRunning { get { return MjpegStreamer.IsRunning; } }

        /// <summary>
        /// Address where http requests are captured
        /// </summary>
        public string ListenAddress { get { return MjpegStreamer.ListenAddress; } }

        /// <summary>
        /// Created in the constructor through CreateStreamer and set to null on Dispose, so it may
        /// be null after disposal.
        /// </summary>
        public virtual OzBaseMJPEGStreamer MjpegStreamer { get;
            protected set;
        }

        /// <summary>
        /// Get or set fullscreen bar locking
        /// </summary>
        /// <remarks>Specify this variable before simulation running.</remarks>
        public bool LockFullscreenBar
        {
            // Has no effect if called before the fullscreen bar is built; the constructor builds
            // it.
            set
            {
                if (_fullScreenBar == null)
                {
                    return;
                }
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
        /// Construct new MJPEGStreamer
        /// </summary>
        /// <param name="listenPort">Port the webserver handles http requests on, -1 if you don't want to make a new webserver</param>
        public OzGPC_MJPEGStreamerBase(int listenPort = -1, int forcedFrameInterval = 0)
        {
            // Order matters: the image and bar must exist before Src and the bar lock are set, and
            // the streamer before GetSrc.
            base.ItemDistance = "0";
            Image = new OzGPC_Image();
            Image.CSS.Box.Margin = "auto";
            Image.CSS.Box.MinWidth = "0";
            Image.CSSUpdate();
            Add<OzGPC_Image>(Image);
            Add(CreateFullscreenBar());
            base.SocketLinkEnabled = true;
            // Zero means "not given" and is replaced by a 7 frame interval used for display.
            if (forcedFrameInterval == 0)
            {
                forcedFrameInterval = 7; // default value for display
            }
            MjpegStreamer = CreateStreamer(listenPort, forcedFrameInterval);
            MjpegStreamer.ClientConnected += _mjpegStreamer_ClientConnected;
            MjpegStreamer.ClientDisconnected += _mjpegStreamer_ClientDisconnected;

            // Uses the streamer's listen address; IndexB recomputes it on each page load.
            Src = GetSrc();

            base.CSS.Box.Position = BoxPosition.Relative;
            base.CSS.Background.Background = "black";
            base.CSS.Box.Width = "100%";
            base.CSS.Box.Height = "100%";
            base.CSSUpdate();
            // The client script is started with this element's ID so it can find the image and
            // fullscreen bar.
            OnLoad += " InitMJPEGStreamer('" + ID + "');";
        }

        /// <summary>
        /// Creates the container containing the fullscreen button and its functionality
        /// </summary>
        private OzGPC CreateFullscreenBar()
        {
            _fullScreenBar = new OzGPC_Container();
            _fullScreenBar.AddClass("StreamerFullscreenBar");
            OzGPC_Image fullscreenButton = new OzGPC_Image("Fullscreen_Icon.svg");
            fullscreenButton.JS.Script.InitScript(OzScriptType.OnClick, "ToggleStreamerFullScreen('" + ID + "');");
            fullscreenButton.AddClass("StreamFullscreenButton");
            _fullScreenBar.Content = fullscreenButton;
            return _fullScreenBar;
        }

        /// <summary>
        /// Override to supply a different streamer; it is called from the base constructor, before
        /// derived constructors run.
        /// </summary>
        protected virtual OzBaseMJPEGStreamer CreateStreamer(int listenPort, int forcedFrameInterval)
        {
            return new OzBaseMJPEGStreamer(new OzConf_MJPEGStreamServerBase(listenPort, forcedFrameInterval));
        }

        /// <summary>
        /// Start MJPEG stream
        /// </summary>
        /// <returns>true if success</returns>
        public virtual bool Start()
        {
            // Base implementation does nothing and reports failure; derived streamers start the
            // stream.
            return false;
        }

        /// <summary>
        /// Stop MJPEG stream
        /// </summary>
        /// <returns>true if success</returns>
        public virtual bool Stop()
        {
            return false;
        }

        /// <summary>
        /// Each client's stream stops when that client leaves; others keep streaming.
        /// </summary>
        private void _mjpegStreamer_ClientDisconnected(object sender, OzEventArgs<OzBaseMJPEGStreamConnection> e)
        {
            e.Item.StopStreaming();
        }

        private void _mjpegStreamer_ClientConnected(object sender, OzEventArgs<OzBaseMJPEGStreamConnection> e)
        {
            e.Item.StartStreaming();
        }

        /// <summary>
        /// Get stream src path using domain of the container webpage. Should only be called before simulation is running.
        /// </summary>
        public string GetSrc()
        {
            return GetSrc(MjpegStreamer.ListenAddress);
        }

        /// <summary>
        /// Get stream src path using a given domain
        /// </summary>
        /// <param name="domain">domain to use</param>
        /// <returns>src path</returns>
        public string GetSrc(string domain)
        {
            return "http://" + domain + ":" + MjpegStreamer.Conf.ListenPort.ToString();
        }

        /// <summary>
        /// Get stream src path using a given requestparams
        /// </summary>
        /// <param name="r">request params to use</param>
        /// <returns>src path</returns>
        public string GetSrc(OzHttpRequestParams r)
        {
            // Returns null when there is no request or no referrer, so callers must handle a
            // missing src.
            if (r == null)
            {
                return null;
            }
            if (r.Context.Request.UrlReferrer == null)
            {
                return null;
            }
            return GetSrc(r.Context.Request.UrlReferrer.Host);
        }

        /// <summary>
        /// Load prepare and send content back to the client
        /// </summary>
        /// <param name="requestParams">http request values</param>
        public override void IndexB(OzHttpRequestParams requestParams)
        {
            Src = GetSrc();
            base.IndexB(requestParams);
        }

        /// <summary>
        /// Discard unmanaged resources held by this instance
        /// </summary>
        public override void Dispose()
        {
            // Checked again under the lock so two concurrent Dispose calls release the streamer
            // only once.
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
                // Stop runs before event handlers are removed so connected clients are still
                // stopped through them.
                Stop();
                if (MjpegStreamer != null)
                {
                    MjpegStreamer.ClientConnected -= _mjpegStreamer_ClientConnected;
                    MjpegStreamer.ClientDisconnected -= _mjpegStreamer_ClientDisconnected;
                    MjpegStreamer.Dispose();
                    MjpegStreamer = null;
                }
                base.Dispose();
            }
        }
    }
}
