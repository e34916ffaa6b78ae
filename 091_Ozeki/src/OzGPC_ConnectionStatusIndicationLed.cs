/*
 * Colours an LED to show a connection: green for connected, red for disconnected or no connection
 * management, yellow while connecting or disconnecting, and white with a green border for away. It
 * works either from a fixed OzConnectionState given once, or from a live IOzConnectionManagement.
 * In the live case it subscribes to five events, and the ConnectionStateInfo text sets the first
 * colour. Event handlers always refresh, while constructors never do. Colour changes are skipped
 * once the LED is disposed, and Dispose drops the event subscriptions.
 */
namespace Ozeki
{
    /// <summary>
    /// Provides a LED + update logic that shows the state of the connection;
    /// </summary>
    public class OzGPC_ConnectionStatusIndicationLed : OzGPC_Led
    {
        #region Private Properties
        private IOzConnectionManagement ConnectionManagement;
        #endregion

        #region Construtor logic
        /// <summary>
        /// Shows one fixed state without subscribing to anything; Unknown, Away and the other
        /// states match no case and leave the LED's default colour.
        /// </summary>
        public OzGPC_ConnectionStatusIndicationLed(OzConnectionState connectionStateType)
            : base()
        {
            SetConnectionState(connectionStateType, false);
        }

        private void SetConnectionState(OzConnectionState connectionStateType, bool flag)
        {
            switch (connectionStateType.Get)
            {
                case OzConnectionState.Connected:
                    ChangeColor(OzColor.Green, flag);
                    break;
                case OzConnectionState.Disconnected:
                    ChangeColor(OzColor.Red, flag);
                    break;
                case OzConnectionState.Connecting:
                case OzConnectionState.Disconnecting:
                    ChangeColor(OzColor.Yellow, flag);
                    break;
            }
        }

        /// <summary>
        /// Lets code in this assembly push a state directly, without refreshing unless asked; it
        /// does nothing after disposal.
        /// </summary>
        internal void SetAvailability(OzConnectionState availability, bool refresh)
        {
            if (IsDisposed == true)
            {
                return;
            }

            SetConnectionState(availability, refresh);
        }

        /// <summary>
        /// Static and independent of any LED: it maps status text to an image file. Connecting
        /// shares the online image, and any unmatched text, null included, gets the offline one.
        /// </summary>
        public static string GetAvailabilityPathByStatus(string status)
        {
            switch (status)
            {
                case OzConnectionStatusIndicationText.CONNECTED:
                case OzConnectionStatusIndicationText.CONNECTING:
                    return "OzOnline.png";
                case OzConnectionStatusIndicationText.AWAY:
                    return "OzAway.png";
                case OzConnectionStatusIndicationText.DISCONNECTING:
                case OzConnectionStatusIndicationText.DISCONNECTED:
                default:
                    return "OzOffline.png";
            }
        }

        /// <summary>
        /// Connection Status Indication Led Class constructor. 
        /// </summary>
        public OzGPC_ConnectionStatusIndicationLed(IOzConnectionManagement connectionManagement)
        {
            SetConnection(connectionManagement, false);
        }

        /// <summary>
        /// Unsubscribes from the old con. mgmt. SetConnection-event gets called when connection management is set.
        /// </summary>
        public void SetConnection(IOzConnectionManagement connectionManagement, bool refresh)
        {
            UnsubscribeEvents();

            if (connectionManagement == null)
            {
                ChangeColor(OzColor.Red, refresh);
                return;
            }

            ConnectionManagement = connectionManagement;

            ConnectionManagement.OnConnected += ConnectionManagement_OnConnected;
            ConnectionManagement.OnDisconnected += ConnectionManagement_OnDisconnected;
            ConnectionManagement.OnConnecting += ConnectionManagement_OnConnectingOrDisconnecting;
            ConnectionManagement.OnDisconnecting += ConnectionManagement_OnConnectingOrDisconnecting;
            ConnectionManagement.OnStatusTextChanged += ConnectionManagement_OnStatusTextChanged;

            // The first colour comes from the status text rather than from ConnectionState; text
            // matching none of the five constants leaves the colour unchanged.
            SetConnectionStateInfo(ConnectionManagement.ConnectionStateInfo, refresh);
        }

        /// <summary>
        /// Only this handler and SetConnection read the status text, so only they can produce the
        /// Away look.
        /// </summary>
        void ConnectionManagement_OnStatusTextChanged(object sender, OzConnStateTextArgs e)
        {
            SetConnectionStateInfo(e.StateText, true);
        }

        private void SetConnectionStateInfo(string connectionStateInfo, bool refresh)
        {
            switch (connectionStateInfo)
            {
                case OzConnectionStatusIndicationText.CONNECTED:
                    ChangeColor(OzColor.Green, refresh);
                    break;
                case OzConnectionStatusIndicationText.DISCONNECTED:
                    ChangeColor(OzColor.Red, refresh);
                    break;
                case OzConnectionStatusIndicationText.DISCONNECTING:
                case OzConnectionStatusIndicationText.CONNECTING:
                    ChangeColor(OzColor.Yellow, refresh);
                    break;
                case OzConnectionStatusIndicationText.AWAY:
                    ChangeColorAndBorder(OzColor.White, OzColor.Green, refresh);
                    break;
            }
        }

        private void ConnectionManagement_OnConnected(object sender, OzConnEventArgs e)
        {
            ChangeColor(OzColor.Green);
        }

        private void ConnectionManagement_OnDisconnected(object sender, OzConnEventArgs e)
        {
            ChangeColor(OzColor.Red);
        }

        private void ConnectionManagement_OnConnectingOrDisconnecting(object sender, OzConnEventArgs e)
        {
            ChangeColor(OzColor.Yellow);
        }

        private void ChangeColor(OzColor color)
        {
            ChangeColor(color, true);
        }

        /// <summary>
        /// Removing the border colour clears the green border left by the Away look, so switching
        /// from away back to connected shows a plain green LED. IsDisposed is rechecked inside the
        /// lock because Dispose takes the same lock.
        /// </summary>
        private void ChangeColor(OzColor color, bool flag)
        {
            if (IsDisposed == true)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed == true)
                {
                    return;
                }

                CSS.Border.RemoveCSS(BorderPropertiesEnum.Color);
                Color = color;
                if (flag)
                {
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Sets the border that ChangeColor later removes; it is used only for the Away look.
        /// </summary>
        private void ChangeColorAndBorder(OzColor color, OzColor border, bool flag)
        {
            if (IsDisposed == true)
            {
                return;
            }

            CSS.Border.Color = border;
            Color = color;
            if (flag)
            {
                Refresh();

            }
        }
        #endregion

        #region Dispose
        public override void Dispose()
        {
            if (IsDisposed == true)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed == true)
                {
                    return;
                }

                UnsubscribeEvents();

                base.Dispose();
            }
        }

        /// <summary>
        /// The field is not cleared, so calling this again on the same management only removes
        /// handlers that are no longer attached, which has no effect.
        /// </summary>
        private void UnsubscribeEvents()
        {
            if (ConnectionManagement == null)
            {
                return;
            }

            ConnectionManagement.OnConnected -= ConnectionManagement_OnConnected;
            ConnectionManagement.OnDisconnected -= ConnectionManagement_OnDisconnected;
            ConnectionManagement.OnConnecting -= ConnectionManagement_OnConnectingOrDisconnecting;
            ConnectionManagement.OnDisconnecting -= ConnectionManagement_OnConnectingOrDisconnecting;
            ConnectionManagement.OnStatusTextChanged -= ConnectionManagement_OnStatusTextChanged;
        }
        #endregion
    }
}
