/*
 * Web page control that shows an MJPEG stream in a full-size black panel: an image element whose
 * source points at a streaming server, plus a fullscreen toggle bar. The constructor builds the
 * streamer through the overridable CreateStreamer and subscribes so each connecting client starts
 * streaming and each disconnecting one stops. It then points the image at the streamer's listen
 * address and port. Each page request refreshes that source, and disposal stops the control,
 * unsubscribes and disposes the streamer under the control's lock.
 */
namespace Ozeki
{
    public class OzGPC_MJPEGStreamerBase : OzGPC_List
    {
        #region Variables

        public OzGPC_Image Image;

        private OzGPC_Container _fullScreenBar;

        #endregion


        #region Constructor

        /// <summary>
        /// A listen port of -1 goes to the server configuration unchanged; a frame interval of 0 is
        /// replaced by 7.
        /// </summary>
        public OzGPC_MJPEGStreamerBase(int listenPort = -1, int forcedFrameInterval = 0)
        {
            ItemDistance = "0";

            // Picture
            this.Image = new OzGPC_Image();
            this.Image.CSS.Box.Margin = "auto";
            this.Image.CSS.Box.MinWidth = "0";
            this.Image.CSSUpdate();
            this.Add(Image);
            this.Add(CreateFullscreenBar());

            SocketLinkEnabled = true;

            if (forcedFrameInterval == 0)
            {
                forcedFrameInterval = 7;
            }

            // Src is set only after the streamer exists, because GetSrc reads the streamer's
            // listen address and configured port.
            this.MjpegStreamer = this.CreateStreamer(listenPort, forcedFrameInterval);

            this.MjpegStreamer.ClientConnected += _mjpegStreamer_ClientConnected;
            this.MjpegStreamer.ClientDisconnected += _mjpegStreamer_ClientDisconnected;

            this.Src = GetSrc();

            this.CSS.Box.Position = BoxPosition.Absolute;
            this.CSS.Background.Background = "black";
            this.CSS.Box.Width = "100%";
            this.CSS.Box.Height = "100%";
            this.CSSUpdate();

            // Set the name of the streamer
            this.OnLoad += " InitMJPEGStreamer('" + this.ID + "');";
        }

        #endregion


        #region Css, Javascript

        protected override System.Collections.Generic.List<OzHtmlHead> HeadElements()
        {
            var list = base.HeadElements();

            // Css files
            list.Add(new OzHtmlHead_CSS("MJPEGStreamer.css"));

            // Script files
            list.Add(new OzHtmlHead_Script("MJPEGStreamer.js"));

            return list;
        } 

        #endregion


        #region Props

        /// <summary>
        /// With no image element, reading gives an empty string and writing is ignored.
        /// </summary>
        public string Src
        {
            get
            {
                if (this.Image == null)
                {
                    return string.Empty;
                }
                
                return this.Image.Src;
            }
            set
            {
                if (this.Image != null)
                {
                    this.Image.Src = value;
                }
            }
        }

        /// <summary>
        /// Write-only: true adds the locked CSS class to the fullscreen bar and false removes it;
        /// if the bar has not been built yet, nothing happens.
        /// </summary>
        public bool LockFullscreenBar
        {
            set
            {
                if (this._fullScreenBar == null)
                {
                    return;
                }

                if (value)
                {
                    this._fullScreenBar.AddClass("StreamerFullscreenBarLocked");
                    return;
                }

                this._fullScreenBar.RemoveClass("StreamerFullscreenBarLocked");
            }
        }

        public virtual OzBaseMJPEGStreamer MjpegStreamer { get; protected set; }

        /// <summary>
        /// Is it running or is it started
        /// </summary>
        public bool IsRunning
        {
            get { return this.MjpegStreamer.IsRunning; }
        }

        public string ListenAddress
        {
            get
            {
                return this.MjpegStreamer.ListenAddress;
            }
        }

        #endregion


        #region Creations

        /// <summary>
        /// Override this to supply another streamer. It runs inside the base constructor, before
        /// any derived constructor body, so derived fields are not yet set when it runs.
        /// </summary>
        protected virtual OzBaseMJPEGStreamer CreateStreamer(int listenPort, int forcedFrameInterval)
        {
            return new OzBaseMJPEGStreamer(new OzConf_MJPEGStreamServerBase(listenPort, forcedFrameInterval));
        }

        private OzGPC CreateFullscreenBar()
        {
            _fullScreenBar = new OzGPC_Container();
            this._fullScreenBar.AddClass("StreamerFullscreenBar");

            OzGPC_Image fullscreen_icon = new OzGPC_Image("Fullscreen_Icon.svg");
            // The click handler gets this control's ID, so the script toggles fullscreen for this
            // streamer only.
            fullscreen_icon.JS.Script.InitScript(OzScriptType.OnClick, "ToggleStreamerFullScreen('" + this.ID + "');");
            fullscreen_icon.AddClass("StreamFullscreenButton");

            this._fullScreenBar.Content = fullscreen_icon;

            return this._fullScreenBar;
        }

        #endregion


        #region Send and receive

        /// <summary>
        /// The base class streams nothing itself and returns false. Dispose still calls Stop, so an
        /// override that ends the stream is reached on disposal.
        /// </summary>
        public virtual bool Start()
        {
            return false;
        }

        public virtual bool Stop()
        {
            return false;
        }

        #endregion


        #region Event receivers

        private void _mjpegStreamer_ClientDisconnected(object sender, OzEventArgs<OzBaseMJPEGStreamConnection> e)
        {
            e.Item.StopStreaming();
        }

        private void _mjpegStreamer_ClientConnected(object sender, OzEventArgs<OzBaseMJPEGStreamConnection> e)
        {
            e.Item.StartStreaming();
        }

        #endregion


        #region Source handling

        public string GetSrc()
        {
            return GetSrc(MjpegStreamer.ListenAddress);
        }

        public string GetSrc(string domain)
        {
            return "http://" + domain + ":" + ((OzConf_P_Server)this.MjpegStreamer.Conf).ListenPort;            
        }

        /// <summary>
        /// Uses the host of the page the request came from, so the browser is sent to the same name
        /// it used. Without a request or a referrer it returns null.
        /// </summary>
        public string GetSrc(OzHttpRequestParams r)
        {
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

        #endregion


        #region Net events

        /// <summary>
        /// Src is recomputed from the listen address on every page request, before the base control
        /// renders it.
        /// </summary>
        public override void IndexB(OzHttpRequestParams requestParams)
        {
            this.Src = GetSrc();
            
            base.IndexB(requestParams);
        }

        #endregion


        #region Disposable system

        public override void Dispose()
        {
            // Checked once without the lock as a cheap early exit, and again under the lock so two
            // concurrent callers do not both tear down the streamer.
            if (base.IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (base.IsDisposed)
                {
                    return;
                }

                this.Stop();

                if (this.MjpegStreamer != null)
                {
                    // Handlers are removed before the streamer is disposed, so no later connect or
                    // disconnect event reaches this control.
                    this.MjpegStreamer.ClientConnected -= _mjpegStreamer_ClientConnected;
                    this.MjpegStreamer.ClientDisconnected -= _mjpegStreamer_ClientDisconnected;

                    this.MjpegStreamer.Dispose();
                    MjpegStreamer = null;
                }

                base.Dispose();
            }
        }

        #endregion
    }
}
