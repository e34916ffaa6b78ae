/*
 * Draws a 16-pixel connection status image followed by Connect and Disconnect buttons, all bound
 * to one IOzConnectionManagement. Setting Management subscribes to its OnConnected and
 * OnDisconnected events and drops any earlier subscription. Those events run OnConnected or
 * OnDisconnected with refresh on, which switch the image and enable exactly one button. Connect
 * shows the orange image and disables both buttons before calling Connect; Disconnect only calls
 * Disconnect and waits for the event. Every change runs under the SYNC lock and refreshes only
 * parts whose state really changed, and in Automatic connection mode the control is hidden and
 * IndexB renders nothing.
 */
namespace Ozeki
{
    /// <summary>
    /// ConnectionManagementLabel(connectionManagement : IOzOpenConnectionMgmt)
    /// A label with connection status (red, green, orange) picture
    /// and with optional Connect & Disconnect buttons
    /// </summary>
    public class OzGPC_ConnectionManagementLabel : OzGPC_List
    {
        /// <summary>
        /// Image files assigned to _status.Src; the state methods compare Src against them to skip
        /// work when the image is already right.
        /// </summary>
        private const string Green = "green_connected.svg";
        private const string Red = "red_disconnected.svg";
        private const string Orange = "orange_connecting.png";
        private const string Gray = "gray_noconnection.svg";

        OzGPC_Image _status;

        public OzGPC_Button ConnectButton { get; private set; }

        public OzGPC_Button DisconnectButton{ get; private set; }

        IOzConnectionManagement _management;

        public IOzConnectionManagement Management
        {
            get { return _management; }
            set { ManagementSet(value); }
        }

        /// <summary>
        /// Both buttons start disabled, and only a known connection state or a connection event
        /// enables one of them. Stopping click propagation keeps the client-side click from also
        /// reaching enclosing elements.
        /// </summary>
        public OzGPC_ConnectionManagementLabel()
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "5px";

            CSS.Box.AlignItems = BoxAlignItems.Center;
            CSSUpdate();

            _status = new OzGPC_Image();
            _status.CSS.Box.Width = "16px";
            _status.CSS.Box.Height = "16px";
            _status.CSS.Basic.Cursor = BasicUICursor.Default;
            _status.CSSUpdate();

            ConnectButton = new OzGPC_Button("Connect");
            ConnectButton.JS.Script.OnClick.Function.IsStopPropagation = true;
            ConnectButton.Enabled = false;
            ConnectButton.JS.OnClick += Connect_OnClick;

            DisconnectButton = new OzGPC_Button("Disconnect");
            DisconnectButton.JS.Script.OnClick.Function.IsStopPropagation = true;
            DisconnectButton.Enabled = false;
            DisconnectButton.JS.OnClick += Disconnect_OnClick;

            AddItems( new OzGPC[]{_status, ConnectButton, DisconnectButton });
        }

        /// <summary>
        /// ConnectionManagementLabel(cm : IOzConnectionManagement)
        /// </summary>
        /// <param name="connectionManagement">IOzOpenConnectionMgmt</param>
        public OzGPC_ConnectionManagementLabel(IOzConnectionManagement management): this()
        {
            // management must not be null, since ManagementSet subscribes to its events without a
            // check. ManagementSet sets the image but never enables a button, so the calls below
            // finish the job. For a Connected management it turns the image green and disables
            // Connect, then OnConnected(false) enables Disconnect.
            Management = management;

            if (management.ConnectionMode == OzConnectionMode.Automatic)
            {
                CSS.Box.Display = BoxDisplay.None;
                CSSUpdate();
            }

            // Connecting, Disconnecting and the other states call neither method, so both buttons
            // stay disabled.
            OzConnectionState conn = management.ConnectionState;
            
            if (conn == OzConnectionState.Disconnected)
            {
                OnDisconnected(false);
            }
            else if (conn == OzConnectionState.Connected)
            {
                OnConnected(false);
            }
        }

        /// <summary>
        /// isRefresh is false while the control is being built, before anything has been rendered.
        /// It is true from events and clicks, where each changed part is pushed to the page with
        /// Refresh.
        /// </summary>
        private void OnConnecting(bool isRefresh)
        {
            lock (SYNC)
            {
                if (ConnectButton.Enabled == true)
                {
                    ConnectButton.Enabled = false;
                    if (isRefresh)
                    {
                        ConnectButton.Refresh();
                    }
                }

                if (DisconnectButton.Enabled == true)
                {
                    DisconnectButton.Enabled = false;
                    if (isRefresh)
                    {
                        DisconnectButton.Refresh();
                    }
                }

                if (_status.Src != Orange)
                {
                    _status.Src = Orange;
                    if (isRefresh)
                    {
                        _status.Refresh();
                    }
                }
            }
        }

        private void OnDisconnected(bool isRefresh)
        {
            lock (SYNC)
            {
                if (_status.Src != Red)
                {
                    _status.Src = Red;
                    if (isRefresh)
                    {
                        _status.Refresh();
                    }
                }

                if (ConnectButton.Enabled == false)
                {
                    ConnectButton.Enabled = true;
                    if (isRefresh)
                    {
                        ConnectButton.Refresh();
                    }
                }

                if (DisconnectButton.Enabled == true)
                {
                    DisconnectButton.Enabled = false;
                    if (isRefresh)
                    {
                        DisconnectButton.Refresh();
                    }
                }
            }
        }

        private void _management_OnDisconnected(object sender, OzConnEventArgs e)
        {
            OnDisconnected(true);
        }

        private void OnConnected(bool isRefresh)
        {
            lock (SYNC)
            {
                if (_status.Src != Green)
                {
                    _status.Src = Green;
                    if (isRefresh)
                    {
                        _status.Refresh();
                    }
                }

                if (ConnectButton.Enabled == true)
                {
                    ConnectButton.Enabled = false;
                    if (isRefresh)
                    {
                        ConnectButton.Refresh();
                    }
                }

                if (DisconnectButton.Enabled == false)
                {
                    DisconnectButton.Enabled = true;
                    if (isRefresh)
                    {
                        DisconnectButton.Refresh();
                    }
                }
            }
        }

        private void _management_OnConnected(object sender, OzConnEventArgs e)
        {
            OnConnected(true);
        }

        /// <summary>
        /// The view is not changed here; the OnDisconnected event from Management turns the image
        /// red and swaps the enabled button.
        /// </summary>
        private void Disconnect_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (Management != null)
            {
                Management.Disconnect(string.Empty);
            }
        }

        /// <summary>
        /// OnConnecting runs first, so both buttons are already disabled and the image is orange
        /// while Connect works. The later OnConnected event turns the image green and enables
        /// Disconnect.
        /// </summary>
        private void Connect_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (Management != null)
            {
                OnConnecting(true);
                Management.Connect();
            }
        }

        /// <summary>
        /// Removing the old handlers first stops a replaced management from still driving this
        /// label. The switch only sets fields and calls no Refresh, so after a later change of
        /// Management the new look appears at the next render.
        /// </summary>
        private void ManagementSet(IOzConnectionManagement management)
        {
            lock (SYNC)
            {
                if (_management != null)
                {
                    _management.OnConnected -= _management_OnConnected;
                    _management.OnDisconnected -= _management_OnDisconnected;
                }

                _management = management;
                _management.OnConnected += _management_OnConnected;
                _management.OnDisconnected += _management_OnDisconnected;

                // Switches on Get because the case labels are byte constants; Unknown and the
                // other states leave the image and buttons as they were.
                switch (Management.ConnectionState.Get)
                {
                    case OzConnectionState.Connecting:
                    case OzConnectionState.Disconnecting:
                        _status.Src = Orange;
                        break;
                    case OzConnectionState.Connected:
                        ConnectButton.Enabled = false;
                        _status.Src = Green;
                        break;
                    case OzConnectionState.Disconnected:
                        DisconnectButton.Enabled = false;
                        _status.Src = Red;
                        break;
                }
            }
        }

        /// <summary>
        /// In Automatic mode this renders nothing, on top of the display:none set in the
        /// constructor; with no Management it renders normally.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            if (Management != null)
            {
                if (Management.ConnectionMode == OzConnectionMode.Automatic)
                {
                    return; //no label needed for connection managemnt if it is automatic
                }
            }

            base.IndexB(r);
        }

        /// <summary>
        /// IsDisposed is checked again inside the lock so two concurrent calls dispose only once.
        /// Handlers are removed before the children are disposed, so a later connection event no
        /// longer calls into this label.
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
                
                if (_status != null)
                {
                    _status.Dispose();
                    _status = null;
                }

                if (Management != null)
                {
                    Management.OnConnected -= _management_OnConnected;
                    Management.OnDisconnected -= _management_OnDisconnected;
                }

                if (ConnectButton != null)
                {
                    if (ConnectButton.JS != null)
                    {
                        ConnectButton.JS.OnClick -= Connect_OnClick;
                    }

                    ConnectButton.Dispose();
                    ConnectButton = null;
                }

                if (DisconnectButton != null)
                {
                    if (DisconnectButton.JS != null)
                    {

                        DisconnectButton.JS.OnClick -= Disconnect_OnClick;
                    }
                    DisconnectButton.Dispose();
                    DisconnectButton = null;
                }

                base.Dispose();
            }
        }
    }
}
