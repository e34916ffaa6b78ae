using System.Collections.Generic;
using Ozeki.GUI.Elements;


namespace Ozeki
{
    /// <summary>
    /// The Connection Tray Icon's base class.
    /// </summary>
    public class OzGPC_ConnectionTrayIcon : OzGPC_List
    {
        /// <summary>
        /// The Ozeki 2 connection this icon refers to.
        /// </summary>
        protected OzC Connection;

        /// <summary>
        /// The connection status indicator, which displays a colour according to various 
        /// states: green= connected, red= disconnected, orange= readying for reconnection or connecting.
        /// </summary>
        OzGPC_Container _indicator;

        /// <summary>
        /// Overrides the parent class method and adds a CSS file to the header that is specific
        /// to this UI element.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            var res = base.HeadElements();

            res.Add(new OzHtmlHead_CSS("ConnectionTrayIcon.css"));

            return res;
        }

        /// <summary>
        /// Constructor of the Connection Tray Icon.
        /// </summary>
        /// <param name="connection">A Connection to monitor.</param>
        public OzGPC_ConnectionTrayIcon(OzC connection)
        {
            ItemDistance = "0";

            Connection = connection;
            AddClass("ConnectionTrayIcon");
            Add(CreateIcon());

            //Enables On.Click.
            JS.Script.InitScript(OzScriptType.OnClick);

            // With no connection, or a connection that is not in client mode, only the icon is
            // shown, with no status indicator and no event handlers.
            if (Connection == null)
            {
                return;
            }
            if (Connection.ConnectionMode != OzConnectionMode.Client)
            {
                return;
            }

            Add(CreateIndicator());

            // Sets the colour for the first load without a refresh, since the element is not yet
            // on screen.
            OzConnectionState connectionState = connection.ConnectionState;

            SetConnectionState(connectionState, false);

            // These handlers keep the icon alive through the connection; Dispose removes them.
            Connection.OnConnected += Connection_OnConnectionStateChanged;
            Connection.OnDisconnected += Connection_OnConnectionStateChanged;
        }
       
        /// <summary>
        /// Creates the icon element. Override this method to provide an icon.
        /// </summary>
        /// <returns>The icon element; null by default.</returns>
        protected virtual OzGPC CreateIcon()
        {
            return null;
        }

        /// <summary>
        /// Creates the element that displays the status indication.
        /// </summary>
        /// <returns>An empty HTML div with the 'ConnectionTrayIconStatus' class.</returns>
        OzGPC CreateIndicator()
        {
            _indicator = new OzGPC_Container();
            _indicator.AddClass("ConnectionTrayIconStatus");
            return _indicator;
        }
        
        /// <summary>
        /// Overrides the parent class method and executes an action when an icon is clicked.
        /// Navigates the user to the management of the relevant connection.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            if (Connection != null)
            {
                // Opens the connection's page inside the Control Panel, with the app name
                // URL-encoded.
                string url = "/" + OzHttpUtility.UrlEncode(OzAppControlPanel.Instance.AppName) 
                    + "/?a=" + Connection.GetURL();
                
                e.Response.NavigateTo(url);
            }
            
            return base.CallOnClick(e);
        }
        /// <summary>
        /// Connects to the corresponding Connection's OnConnection or OnDisconnecion event
        /// to refresh the colour of the status indicator.
        /// </summary>
        /// <param name="sender">The caller, in this case either the Connection when it went online or offline.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void Connection_OnConnectionStateChanged(object sender, OzConnEventArgs e)
        {
            // Reads the state from the event's handler, not from the stored Connection.
            OzConnectionState connectionState = e.ConnHandler.ConnectionState;
            SetConnectionState(connectionState, true);
        }

        /// <summary>
        /// Sets the colour of the indicator according to the state the Connection reports.
        /// </summary>
        /// <param name="stateType">The Connection's state.</param>
        /// <param name="isRefresh">Whether this is the first load or a refresh. In the latter case
        /// the element needs to be refreshed on screen.</param>
        void SetConnectionState(OzConnectionState stateType, bool isRefresh)
        {
            // State 0 gives red, state 1 gives green, and every other state gives orange.
            switch (stateType.Get)
            {
                case 0: ChangeColor("#d40000", isRefresh); break;
                case 1: ChangeColor("#009000", isRefresh); break;
                default: ChangeColor("#eca500", isRefresh); break;
            }
        }

        /// <summary>
        /// Changes the colour of the indicator.
        /// </summary>
        /// <param name="colorString">The HTML colour code format.</param>
        /// <param name="isRefresh">Whether the status indicator needs to be refreshed
        /// on screen, because the change occurs after the parent element has loaded.</param>
        void ChangeColor(string colorString, bool isRefresh)
        {
            // Icons without an indicator, such as those not in client mode, ignore colour changes.
            if (_indicator == null) return;

            _indicator.CSS.Background.Background = colorString;

            // After load the style must be pushed to the page; before load updating the CSS is
            // enough.
            if (isRefresh)
                _indicator.RefreshStyle();
            else
                _indicator.CSSUpdate();
        }

        #region Disposing resources

        /// <summary>
        /// Disposes resources.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;


                // Unsubscribing stops the connection from holding this icon and calling into it
                // after disposal.
                if (Connection != null)
                {
                    Connection.OnConnected -= Connection_OnConnectionStateChanged;
                    Connection.OnDisconnected -= Connection_OnConnectionStateChanged;
                }

                if (_indicator != null)
                {
                    _indicator.Dispose();
                    _indicator = null;
                }
                
                base.Dispose();
            }
        }
        #endregion
    }
}
