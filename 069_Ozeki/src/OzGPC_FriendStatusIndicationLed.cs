namespace Ozeki
{
    /// <summary>
    /// Subscribes to the shared availability manager in the constructor and unsubscribes only in
    /// Dispose. An undisposed LED stays referenced by that event and keeps receiving updates.
    /// </summary>
    public class OzGPC_FriendStatusIndicationLed : OzGPC_Led
    {
        //-------------------------------------------------------------
        #region Variables
        //-------------------------------------------------------------
        private OzFriend _friend = null;
        #endregion
        //-------------------------------------------------------------
        #region Construct
        //-------------------------------------------------------------
        public OzGPC_FriendStatusIndicationLed(OzFriend friend)
        {
            _friend = friend;

            // Subscribes before reading the cache so an update that arrives during the read is
            // still handled.
            OzAvailabilityManagerOfClient.Instance.OnAvailabilityUpdated += this.Instance_OnAvailabilityUpdated;

            this.setInitialState();
        }

        private void setInitialState()
        {
            // Starts red, and a friend with no cached availability stays red.
            this.setIcon(null, OzConnectionState.Disconnected);

            // Get the availabilities from our local cache.
            var availabilities = OzAvailabilityManagerOfClient.Instance.Select().Where(x => x.Matches(_friend)).Query();
            // Only cached entries in the Connected state change the color. The loop stops at the
            // first one whose text is "Connected"; otherwise the last connected entry wins.
            if (availabilities.Count == 0)
            {
                // We do not have any cached values of this friend.
                return;
            }

            // Set the cached status information
            // because of this for example:
            // If the application is closed
            // and reopened while the LED is red
            // then this code is needed to update the 
            // LED color to red.
            foreach (OzAvailability av in availabilities)
            {
                // There should be only one availability.
                if (av.ConnectionState == OzConnectionState.Connected)
                {
                    // Set it to green only if it was connected.  
                    this.setIcon(av.ConnectionStateInfo, av.ConnectionState);

                    // We found the connection that was connected
                    // so we are done.
                    if (av.ConnectionStateInfo == "Connected")
                        break;
                }
            }
        }
        #endregion
        //-------------------------------------------------------------
        #region Update
        //-------------------------------------------------------------
        private void Instance_OnAvailabilityUpdated(object sender, OzEventArgs<OzAvailability> e)
        {
            var av = e.Item;

            // The event fires for every friend's availability, so updates for other friends are
            // ignored.
            if (!av.Matches(_friend))
                return;

            // Live updates apply any state, including Disconnected, unlike the cached start-up
            // state, which only turns the LED green.
            this.setIcon(av.ConnectionStateInfo, av.ConnectionState);
        }

        public void SetConnected()
        {
            this.setIcon(null, OzConnectionState.Connected);
        }

        public void SetDisconnected()
        {
            this.setIcon(null, OzConnectionState.Disconnected);
        }
        #endregion
        //-------------------------------------------------------------
        #region Private
        //-------------------------------------------------------------
        private void setIcon(string statusText, OzConnectionState state)
        {
            //
            // Use the state in the priority because 
            // my friend has sent that specific status.
            // When the state is "fuzzy" then use the
            // connection startus. (which is "typed" and specific.)
            //

            switch (statusText)
            {
                // Status text takes priority over the typed state, so text "Connected" with state
                // Disconnected shows green. Only these exact strings match; null or any other text
                // falls through to the state.
                case "Connected":
                    ChangeColor(OzColor.Green, true);
                    return;

                case "Disconnected":
                    ChangeColor(OzColor.Red, true);
                    return;

                case "Connecting":
                case "Disconnecting":
                    ChangeColor(OzColor.Yellow, true);
                    return;
            }

            // Any state not listed leaves the current color unchanged.
            switch (state.Get)
            {
                case OzConnectionState.Connected:
                    ChangeColor(OzColor.Green, true);
                    break;

                case OzConnectionState.Disconnected:
                    ChangeColor(OzColor.Red, true);
                    break;

                case OzConnectionState.Connecting:
                case OzConnectionState.Disconnecting:
                    ChangeColor(OzColor.Yellow, true);
                    break;

                default:
                    // do nothing.
                    break;
            }
        }

        private void ChangeColor(OzColor color, bool refresh)
        {
            // Color changes after disposal are ignored. This matters because availability events
            // can still arrive while Dispose is in progress.
            if (this.IsDisposed)
            { /* Do nothing */ }
            else
            {
                lock (SYNC)
                {
                    if (this.IsDisposed)
                    { /* Do nothing. */ }
                    else
                    {
                        // Clears a border color that ChangeColorAndBorder may have set, so a plain
                        // color change shows no stale border.
                        this.CSS.Border.RemoveCSS(BorderPropertiesEnum.Color);
                        base.Color = color;
                        if (refresh)
                            this.Refresh();
                    }
                }
            }
        }

        private void ChangeColorAndBorder(OzColor color, OzColor border, bool refresh)
        {
            if (this.IsDisposed)
            { /* Do nothing */ }
            else
            {
                lock (SYNC)
                {
                    if (this.IsDisposed)
                    { /* Do nothing. */ }
                    else
                    {
                        this.CSS.Border.Color = border;
                        base.Color = color;
                        if (refresh)
                            this.Refresh();
                    }
                }
            }
        }
        #endregion
        //-------------------------------------------------------------
        #region Dispose
        //-------------------------------------------------------------
        public override void Dispose()
        {
            if (this.IsDisposed)
            { /* Do nothing, object is already disposed of */ }
            else
            {
                lock (SYNC)
                {
                    if (this.IsDisposed)
                    { /* Do nothing. */ }
                    else
                    {
                        // Unsubscribes before base.Dispose so no availability handler runs against
                        // a disposed control.
                        this.Unsubscribe();

                        base.Dispose();
                    }
                }
            }
        }

        private void Unsubscribe()
        {
            OzAvailabilityManagerOfClient.Instance.OnAvailabilityUpdated -= this.Instance_OnAvailabilityUpdated;
            _friend = null;
        }
        #endregion
    }
} // EOF namespace Ozeki
