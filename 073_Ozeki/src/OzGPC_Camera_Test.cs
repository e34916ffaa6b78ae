/*
 * Builds a camera test view: a camera viewer above a footer holding Refresh and, when supported,
 * Take snapshot buttons. If the camera also implements IOzPTZProvider, a hidden PTZ panel is
 * placed inside the viewer and a toggle icon is inserted into the footer. Home, reboot, patrol and
 * stop use server-side click handlers. The arrow and zoom controls only carry mouse-down and
 * mouse-up scripts that name a direction. OnClientActionReceived turns PTZMouseDown and PTZMouseUp
 * actions back into move, zoom or stop calls on the provider. Dispose unhooks every server-side
 * handler it added and disposes the controls kept in fields.
 */
using Ozeki.Camera;
using Ozeki.OS;

namespace Ozeki
{
    public class OzGPC_Camera_Test : OzGPC_List
    {   
        /// <summary>
        /// Assigned only when CreateFooter adds the snapshot button, so it can stay null; Dispose
        /// checks for that.
        /// </summary>
        private OzGPC_Button _takeSnapshot = null;

        private OzGPC_Button _refresh = null;

        private OzGPC_CameraViewer _cameraViewer;

        private OzGPC_List _footer;

        /// <summary>
        /// The camera cast to IOzPTZProvider. It is null when the camera does not implement the
        /// interface; then no PTZ controls are built and every PTZ handler returns early.
        /// </summary>
        private IOzPTZProvider _ptzDevice = null;
        
        /// <summary>
        /// The camera given to the constructor. It may be null, which CreateFooter and
        /// TakeSnapshot_OnClick both allow for.
        /// </summary>
        private OzC_Camera CameraC;
        
        /// <summary>
        /// These PTZ fields are assigned only by the helpers called from InitPTZControls, so they
        /// stay null for cameras without PTZ support and Dispose skips them.
        /// </summary>
        private OzGPC_Button _setHomeButton = null;
        private OzGPC_Button _toHomeButton = null;
        private OzGPC_Button _rebootButton = null;
        private OzGPC_ComboBox_Enum<PatrolDirection> _patrolDirection = null;
        private OzGPC_NumberPickerDouble _patrolDuration = null;
        private OzGPC_Button _patrolButton = null;
        private OzGPC_Button _buttonStop = null;

        /// <summary>
        /// The button is kept in _refresh so that Dispose can remove Refresh_OnClick before
        /// disposing it.
        /// </summary>
        private OzGPC createRefreshButton()
        {
            _refresh = new OzGPC_Button("Refresh");
            _refresh.CSS.Box.Height = "30px";
            _refresh.Class = "OzGreenControlButton OzControlButton";
            _refresh.JS.OnClick += Refresh_OnClick;
            _refresh.CSSUpdate();
            return _refresh;
        }

        
        /// <summary>
        /// Restarts the viewer's streamer. It does nothing if either the viewer or its streamer is
        /// missing.
        /// </summary>
        private void Refresh_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (_cameraViewer == null || _cameraViewer.Streamer == null) { return; }

            _cameraViewer.Streamer.RefreshStreamer();
        }

        

        /// <summary>
        /// The button is kept in _takeSnapshot so that Dispose can unhook TakeSnapshot_OnClick.
        /// </summary>
        private OzGPC createTakeSnapshotButton()
        {
            _takeSnapshot = new OzGPC_Button("Take snapshot");
            _takeSnapshot.Class = "OzControlButton OzBlueControlButton";
            _takeSnapshot.JS.OnClick += TakeSnapshot_OnClick;
            _takeSnapshot.CSS.Box.MarginLeft = "auto";
            _takeSnapshot.CSSUpdate();
            return _takeSnapshot;
        }
        
        /// <summary>
        /// The handler checks two things in order. A null camera is ignored silently, and a camera
        /// not in the Started state gets an alert. Otherwise it requests a manual snapshot. The
        /// "Snapshot requested." alert confirms only that the request was made, not that a snapshot
        /// was saved.
        /// </summary>
        private void TakeSnapshot_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (CameraC == null)
            {
                return;
            }

            if (CameraC.DeviceState != CameraState.Started)
            {
                AlertAllBrowsers("Camera is not streaming!");
                return;
            }

            CameraC.RequestSnapshot(OzCameraSnapshotRequestType.Manual);
            AlertAllBrowsers("Snapshot requested.");
        }

        /// <summary>
        /// This is the ICamera held by the viewer, not CameraC. OnClientActionReceived uses its
        /// State to block PTZ movement while the stream is not started.
        /// </summary>
        private ICamera CameraDevice
        {
            get
            {
                if (_cameraViewer == null)
                {
                    return null;
                }

                return _cameraViewer.Camera;
            }
        }
        
        /// <summary>
        /// Appends the view's own stylesheet and script to the head elements that the base class
        /// supplies.
        /// </summary>
        protected override System.Collections.Generic.List<OzHtmlHead> HeadElements()
        {
            System.Collections.Generic.List<OzHtmlHead> baseList = base.HeadElements();
            baseList.Add(new OzHtmlHead_CSS("CameraTest.css"));
            baseList.Add(new OzHtmlHead_Script("CameraTest.js"));
            return baseList;
        }
        
        /// <summary>
        /// The order matters. The footer must exist before InitPTZControls, which inserts the PTZ
        /// toggle at index 1 of _footer. For example, a footer of [Refresh, Take snapshot] becomes
        /// [Refresh, toggle, Take snapshot].
        /// </summary>
        public OzGPC_Camera_Test(OzC_Camera device)
        {
            this.CameraC = device;
            setupCSS();
            _cameraViewer = new OzGPC_CameraViewer(CameraC);
            Add(_cameraViewer);
            CreateFooter();
            _ptzDevice = device as IOzPTZProvider;
            if (_ptzDevice != null)
            {
                InitPTZControls();
            }
        }

        /// <summary>
        /// The view fills its parent, with no gap between items and a minimum height of 400px.
        /// </summary>
        private void setupCSS()
        {
            ItemDistance = "0";
            CSS.Box.Width = "100%";
            CSS.Box.Height = "100%";
            // to remain contain the video element
            CSS.Box.Position = BoxPosition.Relative;
            CSS.Box.MinHeight = "400px";
            CSSUpdate();
        }

        /// <summary>
        /// The footer is a dark vertical strip with its items centred. Refresh is always its first
        /// item.
        /// </summary>
        private void CreateFooter()
        {
            _footer = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
            };
            _footer.CSS.Box.Width = "100%";
            _footer.CSS.Box.AlignItems = BoxAlignItems.Center;
            _footer.CSS.Background.Background = "#2f2f2f";
            _footer.CSS.Box.Padding = "5px";
            _footer.CSSUpdate();
            
            Add(_footer);

            _footer.Add(createRefreshButton());


            // With a null camera the snapshot button is still added, but its handler then returns
            // without acting.
            if (CameraC == null || CameraC.IsSnapshotSupported)
            {
                _footer.Add(createTakeSnapshotButton());
            }
        }

        
        /// <summary>
        /// Each button with a server-side click handler is unhooked before it is disposed and its
        /// field is cleared. The combo box and number picker get no C# handlers here, so they are
        /// only disposed. The arrow and zoom controls carry only scripts and are not held in
        /// fields.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                if (IsDisposed) { return; }
                if (_takeSnapshot != null)
                {
                    if (_takeSnapshot.JS != null)
                    {
                        _takeSnapshot.JS.OnClick -= TakeSnapshot_OnClick;
                    }
                    _takeSnapshot.Dispose();
                    _takeSnapshot = null;
                }

                if (_refresh != null)
                {
                    if (_refresh.JS != null)
                    {
                        _refresh.JS.OnClick -= Refresh_OnClick;
                    }
                    _refresh.Dispose();
                    _refresh = null;
                }

                if (_setHomeButton != null)
                {
                    if (_setHomeButton.JS != null)
                    {
                        _setHomeButton.JS.OnClick -= SetHome_OnClick;
                    }
                    _setHomeButton.Dispose();
                    _setHomeButton = null;
                }

                if (_toHomeButton != null)
                {
                    if (_toHomeButton.JS != null)
                    {
                        _toHomeButton.JS.OnClick -= ToHome_OnClick;
                    }
                    _toHomeButton.Dispose();
                    _toHomeButton = null;
                }

                if (_patrolButton != null)
                {
                    if (_patrolButton.JS != null)
                    {
                        _patrolButton.JS.OnClick -= Patrol_OnClick;
                    }
                    _patrolButton.Dispose();
                    _patrolButton = null;
                }

                if (_buttonStop != null)
                {
                    if (_buttonStop.JS != null)
                    {
                        _buttonStop.JS.OnClick -= Stop_OnClick;
                    }
                    _buttonStop.Dispose();
                    _buttonStop = null;
                }

                if (_rebootButton != null)
                {
                    if (_rebootButton.JS != null)
                    {
                        _rebootButton.JS.OnClick -= Reboot_OnClick;
                    }
                    _rebootButton.Dispose();
                    _rebootButton = null;
                }

                if (_patrolDirection != null)
                {
                    _patrolDirection.Dispose();
                    _patrolDirection = null;
                }

                if (_patrolDuration != null)
                {
                    _patrolDuration.Dispose();
                    _patrolDuration = null;
                }
                
                base.Dispose();   
            }
        }

        
        /// <summary>
        /// Builds the PTZ panel, which starts hidden (Display None). It is shown and hidden
        /// entirely in the browser, because the toggle icon's click script calls jQuery toggle on
        /// the panel's ID.
        /// </summary>
        private void InitPTZControls()
        {
            OzGPC_List ptzContainer = new OzGPC_List()
            {
                ItemDistance = "0"
            };
            ptzContainer.AddClass("CameraPTZContainer");
            ptzContainer.CSS.Box.Display = BoxDisplay.None;
            ptzContainer.CSSUpdate();

            OzGPC_Image ptzToggleButton = new OzGPC_Image($"arrow_4direction.svg");
            ptzToggleButton.AddClass("PTZToggleButton");
            ptzToggleButton.InvertSVGColor(OzSVGInvertStyle.BlackToWhite);

            ptzToggleButton.JS.Script.InitScript(OzScriptType.OnClick, $"$('#{ptzContainer.ID}').toggle();");
           // Index 1 places the toggle right after the Refresh button, which CreateFooter added
           // first.
           _footer.Insert(1, ptzToggleButton);

           OzGPC_List ptzHorizontalArrows = new OzGPC_List()
           {
               Orientation = OzListItemType.Horizontal,
               ItemDistance = "0"
           };
           ptzHorizontalArrows.AddClass("PTZHorizontalArrows");

           // The four arrows share one script pattern; only left and right go into a horizontal
           // row, while up and down sit above and below that row.
           OzGPC up = CreatePTZArrow(OzEnumDirection.Up);
           OzGPC down = CreatePTZArrow(OzEnumDirection.Down);
           OzGPC left = CreatePTZArrow(OzEnumDirection.Left);
           OzGPC right = CreatePTZArrow(OzEnumDirection.Right);
            ptzHorizontalArrows.AddItems(left, right);

            OzGPC ptzHome = CreateHomeControls();
           OzGPC ptzZoomArrows = CreateZoomControls();
            OzGPC ptzPatrolControls = CreatePatrolControls();
           OzGPC ptzRebootButton = CreateRebootButton();

            // Top-to-bottom order: home buttons, reboot, up arrow, the left/right row, down arrow,
            // zoom, patrol.
            ptzContainer.AddItems(ptzHome, ptzRebootButton, up, ptzHorizontalArrows, down, ptzZoomArrows, ptzPatrolControls);

            //fixing issue with css after refresh:
            _cameraViewer.CSS.Box.Position = BoxPosition.Relative;
            _cameraViewer.CSSUpdate();
           
            _cameraViewer.Add(ptzContainer);
        }

        /// <summary>
        /// A "Zoom" label sits above a horizontal row, with zoom out (-) placed before zoom in (+).
        /// </summary>
        private OzGPC CreateZoomControls()
        {
            OzGPC_List container = new OzGPC_List()
            {
                ItemDistance = "3px",
            };
            container.Add_Label("Zoom");
            container.AddClass("PTZZoomControls");


            OzGPC_List zoomArrows = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "3px",
            };

            
            OzGPC zoomIn = CreateZoomButton(true);
            OzGPC zoomOut = CreateZoomButton(false);

            zoomArrows.AddItems(zoomOut, zoomIn);
            
            container.Add(zoomArrows);
            return container;
        }

        /// <summary>
        /// Both buttons are kept in fields so that Dispose can remove SetHome_OnClick and
        /// ToHome_OnClick.
        /// </summary>
        private OzGPC CreateHomeControls()
        {
           OzGPC_List homePosition= new OzGPC_List()
           {
               ItemDistance = "6px",
           };
           homePosition.AddClass("PTZHomeControls");

           _setHomeButton = new OzGPC_Button("Set Home");
           _setHomeButton.Class = "PTZControlButton PTZLargeControlButton";
           _setHomeButton.JS.OnClick += SetHome_OnClick;
           
           _toHomeButton = new OzGPC_Button("Home");
           _toHomeButton.Class = "PTZControlButton PTZLargeControlButton";
           _toHomeButton.JS.OnClick += ToHome_OnClick;
           
           homePosition.AddItems(_setHomeButton, _toHomeButton);
           return homePosition;
        }

        private OzGPC CreateRebootButton()
        {
            _rebootButton = new OzGPC_Button("Reboot");
            _rebootButton.Class = "PTZControlButton PTZLargeControlButton PTZRebootButton";
            _rebootButton.JS.OnClick += Reboot_OnClick;
            return _rebootButton;
        }

        /// <summary>
        /// Needs both a provider and IsPTZSupported before the current position is stored as home.
        /// </summary>
        private void SetHome_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (_ptzDevice == null || !_ptzDevice.IsPTZSupported())
            {
                return;
            }
            
            _ptzDevice.SetHome();
        }
        
        /// <summary>
        /// Has the same guards as SetHome_OnClick before the camera is moved to its stored home
        /// position.
        /// </summary>
        private void ToHome_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (_ptzDevice == null || !_ptzDevice.IsPTZSupported())
            {
                return;
            }
            
            _ptzDevice.ToHome();
        }

        /// <summary>
        /// Reboot needs only the provider and does not check IsPTZSupported. A non-empty string
        /// returned by Reboot is shown to the browsers, while null or empty shows nothing.
        /// </summary>
        private void Reboot_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (_ptzDevice == null)
            {
                return;
            }

            string result = _ptzDevice.Reboot();

            if (string.IsNullOrEmpty(result))
            {
                return;
            }
            
            AlertAllBrowsers(result);
        }

        
        /// <summary>
        /// true gives a "+" label with the ZoomIn direction name; false gives "-" with ZoomOut. The
        /// name comes from OzA_NiceTypeName.Get, the same way as for the arrows, so
        /// OnClientActionReceived can map it back.
        /// </summary>
        private OzGPC CreateZoomButton(bool zoomIn)
        {
            string zoomText = zoomIn ? "+" : "-";
            string arrowDir = zoomIn
                ? OzA_NiceTypeName.Get(OzEnumDirection.ZoomIn)
                : OzA_NiceTypeName.Get(OzEnumDirection.ZoomOut);
            
            OzGPC_Label label = new OzGPC_Label(zoomText);
            label.AddClass("PTZZoomButton");

            // onclick events are dealt with JS code because C# and JS were working in different threads and could end up with unpredictable movement
            label.JS.Script.InitScript(OzScriptType.OnMouseDown, $"PTZControlButtonDown('{ID}', '{arrowDir}');");
            label.JS.Script.InitScript(OzScriptType.OnMouseUp, $"PTZControlButtonUp('{ID}');");

            return label;
        }
        
        /// <summary>
        /// Each arrow gets the shared class PTZArrow plus PTZArrow followed by its direction name.
        /// Its mouse-down script sends that same name, and OnClientActionReceived turns it back
        /// into the enum.
        /// </summary>
        private OzGPC CreatePTZArrow(OzEnumDirection direction)
        {
            OzGPC_Container arrow= new OzGPC_Container();
            arrow.AddClass("PTZArrow");
            
            string arrowDir = OzA_NiceTypeName.Get(direction);
            arrow.AddClass("PTZArrow" + arrowDir);
            
            // onclick events are dealt with JS code because C# and JS were working in different threads and could end up with unpredictable movement
            arrow.JS.Script.InitScript(OzScriptType.OnMouseDown, $"PTZControlButtonDown('{ID}', '{arrowDir}');");
            arrow.JS.Script.InitScript(OzScriptType.OnMouseUp, $"PTZControlButtonUp('{ID}');");

            return arrow;
        }

        /// <summary>
        /// Ignores the request unless the viewer's camera is Started, the provider supports PTZ and
        /// a "ca" parameter is present. PTZMouseUp stops movement. PTZMouseDown needs a "direction"
        /// parameter, or nothing happens. Any other "ca" value is ignored.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (CameraDevice == null || CameraDevice.State != CameraState.Started)
            {
                return;
            }
            
            if (_ptzDevice == null || !_ptzDevice.IsPTZSupported())
            {
                return;
            }
            
            if (!request.RequestParamList.TryGetValue("ca", out string type))
            {
                return;
            }

            if (type == "PTZMouseUp")
            {
                StopMovement();
                return;
            }

            if (type == "PTZMouseDown")
            {
                if (!request.RequestParamList.TryGetValue("direction", out string direction))
                {
                    return;
                }

                // This reverses the OzA_NiceTypeName.Get call that built the direction name into
                // the scripts.
                OzEnumDirection e = OzA_NiceTypeName.GetEnumFromAttributeName<OzEnumDirection>(direction);
                MoveToDirection(e);
            }
        }

        private void StopMovement()
        {
           if (_ptzDevice == null) { return; }
            _ptzDevice.StopMoving();
        }

        /// <summary>
        /// Maps the six supported directions to provider calls; any other value returns without
        /// moving the camera.
        /// </summary>
        private void MoveToDirection(OzEnumDirection direction)
        {
            if (_ptzDevice == null) { return; }
            switch (direction)
            {
                case OzEnumDirection.Up:
                    _ptzDevice.MoveUp();
                    break;
                case OzEnumDirection.Down:
                    _ptzDevice.MoveDown();
                    break;
                case OzEnumDirection.Left:
                    _ptzDevice.MoveLeft();
                    break;
                case OzEnumDirection.Right:
                    _ptzDevice.MoveRight();
                    break;
                case OzEnumDirection.ZoomIn:
                    _ptzDevice.ZoomIn();
                    break;
                case OzEnumDirection.ZoomOut:
                    _ptzDevice.ZoomOut();
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Two columns sit side by side: direction choice with the Patrol button on the left,
        /// seconds with the Stop button on the right. The row is marked responsive.
        /// </summary>
        private OzGPC CreatePatrolControls()
        {
            OzGPC_List patrolContainer = new OzGPC_List()
            {
                ItemDistance = "5px",
            };
            patrolContainer.AddClass("PTZPatrolContainer");
            patrolContainer.Add_Label("Patrol").FontSize = 15;

            OzGPC_List mainContainer = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "5px",
            };
            mainContainer.AddClass("PTZPatrolControls");
            mainContainer.IsResponsive = true;

            OzGPC_List colLeft = new OzGPC_List()
            {
                ItemDistance = "3px"
            };
            colLeft.Add_Label("Direction");

            OzGPC_List colRight = new OzGPC_List()
            {
                ItemDistance = "3px"
            };
            colRight.Add_Label("Seconds");
            
            _patrolDirection = new OzGPC_ComboBox_Enum<PatrolDirection>();
            _patrolDirection.CSS.Box.Width = "75px";
            _patrolDirection.AddClass("PTZComboBox");
            _patrolDirection.CSSUpdate();
            
            // The duration in seconds starts at 1, with 1 as its lower bound and int.MaxValue as
            // its upper bound.
            _patrolDuration = new OzGPC_NumberPickerDouble(1d, 1d, int.MaxValue);
            _patrolDuration.CSS.Box.Width = "75px";
            _patrolDuration.AddClass("PTZNumberPicker");
            
            
            _patrolButton = new OzGPC_Button("Patrol");
            _patrolButton.CSS.Box.Width = "75px";
            _patrolButton.Class = "PTZControlButton";
            _patrolButton.JS.OnClick += Patrol_OnClick;
            _patrolButton.CSSUpdate();
            
            _buttonStop = new OzGPC_Button("Stop");
            _buttonStop.CSS.Box.Width = "75px";
            _buttonStop.Class = "PTZControlButton";
            _buttonStop.JS.OnClick += Stop_OnClick;
            _buttonStop.CSSUpdate();
            
            colLeft.AddItems(_patrolDirection, _patrolButton);
            colRight.AddItems(_patrolDuration, _buttonStop);

            mainContainer.AddItems(colLeft, colRight);
            patrolContainer.Add(mainContainer);
            return patrolContainer;
        }

        /// <summary>
        /// Sends the chosen direction as its display name string, not the enum, together with the
        /// duration in seconds. Unlike the home buttons, it does not check IsPTZSupported.
        /// </summary>
        private void Patrol_OnClick(object sender, OzAjaxUpdateArgs e)
        {
           if (_ptzDevice == null || _patrolDirection == null || _patrolDuration == null)
           {
               return;
           }

           string dir = OzA_NiceTypeName.Get(_patrolDirection.Value);
           double dur = _patrolDuration.Value;
           _ptzDevice.Patrol(dir, dur);

        }


        /// <summary>
        /// Calls the same StopMovement path as releasing an arrow or zoom control.
        /// </summary>
        private void Stop_OnClick(object sender, OzAjaxUpdateArgs e)
        {
           StopMovement();
        }
    }

}
