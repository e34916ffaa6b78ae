/*
 * Renders the cluster status line and two clickable circles, Start and Stop, and keeps them in
 * step with the cluster manager. The constructor builds the parts, applies the running or stopped
 * state from IsStarted, then subscribes to the manager's state-changed and start-failed events.
 * SetRunningState and SetStoppedState switch colours, enabled flags, images, the status text and
 * which server-side click handler is attached, so only the circle for the allowed action calls
 * into the manager. The start circle also runs a client script from ClusterStart.js on click.
 * Dispose detaches from the manager and disposes both circles.
 */
using Ozeki.Admin.Components;
using Ozeki.Admin.GUI.Cluster;
using Ozeki.Admin.GUIComponents;
using Ozeki.Admin.GUIContainers;
using Ozeki.Admin.GUIContainers.admin_gui_containers;
using Ozeki.Admin.ManagerAPI;
using Ozeki.Gui.Shared;

namespace Ozeki
{
    public class OzGPC_ClusterStartStop : OzGPC_List
    {
        /// <summary>
        /// Image file names that the state setters swap into the circle images; the start-disabled
        /// name is also passed literally to the client script.
        /// </summary>
        public const string Start_Enabled = "start-enabled.png";
        public const string Start_Disabled = "start-disabled.png";
        public const string Stop_Enabled = "stop-enabled.png";
        public const string Stop_Disabled = "stop-disabled.png";

        public const string TakeOver_Enabled = "TakeOver_enabled_top_menu.svg";
        public const string TakeOver_Disabled = "TakeOver_disabled_top_menu.svg";

        /// <summary>
        /// Holds "Started", "Stopped" or the initial "-"; the state setters compare against it to
        /// decide whether anything needs changing.
        /// </summary>
        private OzGPC_Label _status;
        private OzGPC_CircleCounter _startCircle;
        private OzGPC_Image _startImage;
        private OzGPC_CircleCounter _stopCircle;
        private OzGPC_Image _stopImage;

        /// <summary>
        /// Adds ClusterStart.js to the page head, because the start circle's custom onclick calls
        /// ClusterStartClick, which that script has to provide.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            var e = base.HeadElements();
            e.Add(new OzHtmlHead_Script("ClusterStart.js"));
            return e;
        }

        public OzGPC_ClusterStartStop()
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "0";
            CSS.Box.JustifyContent = BoxJustifyContent.Space_Between;
            CSSUpdate();

            this.Add(createCurrentStatusLabel(), "100%", "auto");
            this.Add(createCircles(), "100%", "auto");


            // All parts must exist before this call, since the setters touch both circles, both
            // images and the status label. No refresh is requested here; only the event handlers
            // ask for one.
            if (OzClusterManager.Instance.IsStarted)
            {
                SetRunningState();
            }
            else
            {
                SetStoppedState();
            }
            // Subscribing last means the handlers never run before the circles, images and label
            // exist.
            subscribeClusterStateChange();
        }
         
        private OzGPC createCircles()
        {
            OzGPC_List e = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "5px",
                CSS =
                {
                    Box =
                    {
                        AlignItems = BoxAlignItems.Center,
                        JustifyContent = BoxJustifyContent.Space_Between
                    }
                }
            };
            e.CSSUpdate();
            e.Add(createStartCircle());
            e.Add(createStopCircle());
            return e;
        }

        private OzGPC createStartCircle()
        {
            // Starts with the disabled image; the constructor's state call replaces it.
            _startImage = new OzGPC_Image(Start_Disabled, "start");
            _startImage.CSS.Box.Height = "52px";
            _startImage.CSS.Box.Width = "52px";
            _startImage.CSSUpdate();
            _startCircle = new OzGPC_CircleCounter();
            _startCircle.CSS.Box.Margin = "5px";
            _startCircle.CSSUpdate();
            // Client-side handler, separate from the server-side OnClick subscription: it receives
            // the start image's ID, the disabled image name, a colour name and the circle's ID.
            // Both IDs are read here, after both objects exist.
            _startCircle.JS.Script.OnClick.Function.Custom =
                "ClusterStartClick('" + _startImage.ID + "', 'start-disabled.png', 'Silver', '" + _startCircle.ID + "');";
            OzGPC_Label startLabel= new OzGPC_Label("Start");
            startLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
            startLabel.CSS.Text.FontSize = "20px";
            startLabel.CSSUpdate();
            OzGPC_List e = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                ItemDistance = "0"
            };
            e.Add(_startImage);
            e.Add(startLabel);
            e.CSS.Box.AlignItems = BoxAlignItems.Center;
            e.CSS.Box.JustifyContent = BoxJustifyContent.Space_Between;
            e.CSSUpdate();
            _startCircle.Content = e;
            return _startCircle;
        }

        private OzGPC createStopCircle()
        {
            _stopCircle = new OzGPC_CircleCounter();
            _stopCircle.CSS.Box.Margin = "5px";
            _stopCircle.CSSUpdate();
            OzGPC_Label stopLabel = new OzGPC_Label("Stop");
            stopLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
            stopLabel.CSS.Text.FontSize = "20px";
            stopLabel.CSSUpdate();
            _stopImage = new OzGPC_Image(Stop_Disabled, "stop");
            _stopImage.CSS.Box.Height = "52px";
            _stopImage.CSS.Box.Width = "52px";
            _stopImage.CSSUpdate();
            OzGPC_List e = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                ItemDistance = "0"
            };
            e.Add(_stopImage);
            e.Add(stopLabel);
            e.CSS.Box.AlignItems = BoxAlignItems.Center;
            e.CSS.Box.JustifyContent = BoxJustifyContent.Space_Between;
            e.CSSUpdate();
            _stopCircle.Content = e;
            // Stop begins disabled; the state setter called right after construction sets the
            // final value.
            _stopCircle.Enabled = false;
            return _stopCircle;
        }

        private OzGPC createCurrentStatusLabel()
        {
            OzGPC_List e = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "0",
                CSS =
                {
                    Box =
                    {
                        AlignItems = BoxAlignItems.Flex_Start,
                        JustifyContent = BoxJustifyContent.Flex_Start
                    }
                }
            };
            e.CSSUpdate();
            // HTML mode lets the &nbsp; entity render as a non-breaking space between the caption
            // and the status value.
            OzGPC_Label i = new OzGPC_Label("Current state: &nbsp;", OzGPC_Label.ContentMode.HTML);
            i.CSS.Text.FontSize = "24px";
            i.CSS.Text.FontWeight = OzFontWeight.Bold;
            i.CSS.Box.Display = BoxDisplay.Flex;
            i.CSS.Box.AlignItems = BoxAlignItems.Center;
            i.CSS.Box.JustifyContent = BoxJustifyContent.Space_Between;
            i.CSSUpdate();
            e.Add(i);
            // The placeholder "-" matches neither guard in the state setters, so the first setter
            // call always applies its full state.
            _status = new OzGPC_Label("-");
            _status.CSS.Text.FontSize = "24px";
            _status.CSS.Box.Display = BoxDisplay.Flex;
            _status.CSS.Box.AlignItems = BoxAlignItems.Center;
            _status.CSS.Box.JustifyContent = BoxJustifyContent.Space_Between;
            _status.CSSUpdate();
            e.Add(_status);
            return new OzGPC_SectionTitle(e);
        }

        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                // Manager events are detached first because the manager is a singleton that would
                // otherwise keep calling into this disposed component.
                unsubscribeClusterStateChange();
                disposeStartCicle();
                disposeStopCircle();
                base.Dispose();
            }
        }

        private void disposeStartCicle()
        {
            if (_startCircle is null)
                return;

            if (_startCircle.JS is not null)
            {
                _startCircle.JS.OnClick -= startCircle_OnClick;
            }
            _startCircle.Dispose();
            _startCircle = null;
        }

        private void disposeStopCircle()
        {
            if (_stopCircle is null)
                return;

            if (_stopCircle.JS is not null)
            {
                _stopCircle.JS.OnClick -= stopCircle_OnClick;
            }
            _stopCircle.Dispose();
            _stopCircle = null;
        }

        private void subscribeClusterStateChange()
        {
            OzClusterManager.Instance.OnStateChanged += ClusterManager_OnStateChanged;
            OzClusterManager.Instance.OnStartFailed += Cluster_OnStartFailed;
        }

        private void unsubscribeClusterStateChange()
        {
            OzClusterManager.Instance.OnStateChanged -= ClusterManager_OnStateChanged;
            OzClusterManager.Instance.OnStartFailed -= Cluster_OnStartFailed;
        }

        /// <summary>
        /// No state setter is called here; the component is only redrawn with its current state.
        /// </summary>
        private void Cluster_OnStartFailed(object sender, EventArgs e)
        {
            Refresh();
        }

       

        /// <summary>
        /// Reads IsStarted rather than the event arguments, and passes true so the change is pushed
        /// out with Refresh.
        /// </summary>
        private void ClusterManager_OnStateChanged(object sender, EventArgs e)
        {
            if (OzClusterManager.Instance.IsStarted)
            {
                SetRunningState(true);
            }
            else
            {
                SetStoppedState(true);
            }
        }

        /// <summary>
        /// Returns early when already "Started". Without this guard a repeated call would attach
        /// stopCircle_OnClick a second time, and one click would call StopClusterOnAllComputers
        /// twice. Example: started on load, then a state-changed event while still running; the
        /// second call returns at once.
        /// </summary>
        public void SetRunningState(bool isRefresh = false)
        {
            if (_status.Text == "Started")
            {
                return;
            }

            _stopCircle.CircleBorderColor = OzColor.Firebrick;
            _startCircle.CircleBorderColor = OzColor.Silver;
            _startCircle.Enabled = false;
            _stopCircle.Enabled = true;
            _status.Text = "Started";
            // Swaps the server-side handlers so that only the Stop circle reacts to clicks while
            // running.
            _startCircle.JS.OnClick -= startCircle_OnClick;
            _stopCircle.JS.OnClick += stopCircle_OnClick;
            _stopImage.Src = Stop_Enabled;
            _startImage.Src = Start_Disabled;
            if (isRefresh)
                Refresh();
        }

        public void SetStoppedState(bool isRefresh = false)
        {
            if (_status.Text == "Stopped")
            {
                return;
            }

            // Mirror of SetRunningState: the "Stopped" guard keeps startCircle_OnClick from being
            // attached twice, and afterwards only the Start circle has a handler.
            _startCircle.CircleBorderColor = OzColor.MediumSeaGreen;
            _stopCircle.CircleBorderColor = OzColor.Silver;
            _startCircle.Enabled = true;
            _stopCircle.Enabled = false;
            _status.Text = "Stopped";
            _stopCircle.JS.OnClick -= stopCircle_OnClick;
            _startCircle.JS.OnClick += startCircle_OnClick;
            _stopImage.Src = Stop_Disabled;
            _startImage.Src = Start_Enabled;
            if (isRefresh)
                Refresh();
        }

        private void stopCircle_OnClick(
            object sender,
            OzAjaxUpdateArgs e)
        {
            // Stops the cluster across all computers rather than only locally.
            OzClusterManager.Instance.StopClusterOnAllComputers();
        }

        private void startCircle_OnClick(
            object sender,
            OzAjaxUpdateArgs e)
        {
            OzClusterManager.Instance.Start(OzClusterStartMode.Manual);
        }
    }
}
