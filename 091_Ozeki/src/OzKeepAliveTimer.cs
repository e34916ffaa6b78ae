using System;
using System.Timers;

namespace Ozeki
{
    /// <summary>
    /// OzKeepAliveTimer is responsible for sending periodical keepalive packets and managing the connection, in case the 'auto reconnect' feature was enabled in the configuration.
    /// It can be configured via the Config class, inside OzKeepAliveTimer.
    /// It is not mandatory to instantiate it, sending keepalive packets is disabled by default.
    /// </summary>
    public class OzKeepAliveTimer : OzIDItem
    {
        #region members

        /// <summary>
        /// Instance of the OzConf_KeepAliveTimer class.
        /// Set the KeepConnectionEnabled = true property and the 'OpeningPacket' property depending on your preferences.
        /// If the KeepConnectionEnbled property is set to true OzKeepAliveTimer will force the given connection object to connect automatically in case the connection becomes disconnected.
        /// Keep in mind that the server and the client library attempt to clean up (close) idle connections after the keepalive period passes.
        /// </summary>
        public OzConf_KeepAliveTimer Config
        {
            get
            {
                return _config;
            }
            set
            {
                _config = value;
                // The value is read back through the getter, so a null Config throws here.
                KeepAlivePeriod = TimeSpan.FromSeconds(Config.KeepAlivePeriod_Sec);
                configureReconnectPeriod(Config.ReconnectPeriod_Sec);

                //This causes update connnection timestamp in things like when config is enabled or disabled.
                KeepConnection_UpdateConnectionLostTimeStamp();
            }
        }
        private OzConf_KeepAliveTimer _config;
        private int configuredReconnectPeriod;

        //Our connection partner...
        private IOzConnectionManagement ManagedConnection;

        private bool connectedSuccessfully;
        private object _keepAliveSync = new object();
        private object _keepConnectSync = new object();

        private bool _keepAliveEnabled;

        private TimeSpan KeepAlivePeriod;

        private bool keepAliveSending;
        #endregion

        #region constructor, destructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="managedConnection">A connection which properties will be managed</param>
        /// <param name="config">Optional configuration. If not provided, default values are applied from different constants.</param>

        public OzKeepAliveTimer(IOzConnectionManagement managedConnection, OzConf_KeepAliveTimer config = null)
        {
            ManagedConnection = managedConnection;

            // Without a config, default values are used.
            if (config == null)
            {
                Config = new OzConf_KeepAliveTimer();
            }
            else
            {
                Config = config;
            }

            keepAliveSending = false;

            //'Reset' the keepalive counter. If the keepalive was disabled for a while, keepalive request were not answered and the regular timer reset the count, we shall not 'remember' the previousy oustanting request.
            //Therefore setting value to 0 won't cause the immediate disconnect.
            KeepAliveOutstandingRequests = 0;

            // Events are hooked only after Config is set, because the handlers read it.
            signupForManagedConnectionEvents();
        }

        private void signupForManagedConnectionEvents()
        {
            ManagedConnection.OnConnected += ManagedConnection_OnConnected;
            ManagedConnection.OnDisconnected += ManagedConnection_OnDisconnected;
            ManagedConnection.OnConnecting += ManagedConnection_OnConnecting;
            ManagedConnection.OnDisconnecting += ManagedConnection_OnDisconnecting;
            // Only IOzMessaging connections report traffic. For other connections, the idle time
            // is reset only by connection state events, so heartbeats go out every period
            // regardless of traffic.
            if (ManagedConnection is IOzMessaging)
            {
                ((IOzMessaging)ManagedConnection).OnDataReceived += ManagedConnection_OnDataReceived;
                ((IOzMessaging)ManagedConnection).OnSubmitSuccessful += ManagedConnection_OnSubmitSuccessful;
            }
        }
        
        /// <summary>
        /// Disables the connection management and stops the inner keepalive timer thread.
        /// This must be called to clean up the inner threads of this class, or to remove reference of the class instance from the connection class.
        /// </summary>
        public override void Dispose()
        {
            // Disabling first stops the timer, so no tick acts on a connection whose events are
            // being removed. The following stopKeepAliveTimer is a no-op if the timer is already
            // stopped.
            DisableConnectionManagement();
            signoffFromManagedConnectionEvents();
            stopKeepAliveTimer();
        }
        private void signoffFromManagedConnectionEvents()
        {
            ManagedConnection.OnConnected -= ManagedConnection_OnConnected;
            ManagedConnection.OnDisconnected -= ManagedConnection_OnDisconnected;
            ManagedConnection.OnConnecting -= ManagedConnection_OnConnecting;
            ManagedConnection.OnDisconnecting -= ManagedConnection_OnDisconnecting;
            if (ManagedConnection is IOzMessaging)
            {
                ((IOzMessaging)ManagedConnection).OnDataReceived -= ManagedConnection_OnDataReceived;
                ((IOzMessaging)ManagedConnection).OnSubmitSuccessful -= ManagedConnection_OnSubmitSuccessful;
            }
        }

        #endregion

        #region events from managed connection
        private void ManagedConnection_OnDisconnecting(object sender, OzConnEventArgs e)
        {
            resetState();
        }
        private void ManagedConnection_OnConnecting(object sender, OzConnEventArgs e)
        {
            resetState();
        }
        private void ManagedConnection_OnDisconnected(object sender, OzConnEventArgs e)
        {
            handleDisconnected();
        }

        private void ManagedConnection_OnConnected(object sender, OzConnEventArgs e)
        {
            resetState();
        }
        private void ManagedConnection_OnSubmitSuccessful(object sender, OzPDUTransferEventArgs e)
        {
            // A successful send counts as traffic and postpones the next heartbeat.
            LastDataSentOrReceivedTick = Environment.TickCount;
        }

        private void ManagedConnection_OnDataReceived(object sender, OzPDUTransferEventArgs e)
        {
            LastDataSentOrReceivedTick = Environment.TickCount;
            // Received data resets the back-off only once per connection. connectedSuccessfully is
            // cleared again by resetState on every connection state event.
            treatAsConnected();
        }

        private void handleDisconnected()
        {
            resetState();
            // resetState stamps the disconnect time first, so the grown period is measured from
            // this disconnect.
            incrementReconnectTimer();
        }

        private void incrementReconnectTimer()
        {
            if (!Config.KeepConnectionEnabled)
            {
                return;
            }

            if (!Config.ReconnectPeriodIncrement)
            {
                return;
            }

            // The value is in seconds. It grows by 10% and is rounded to whole seconds: 30 -> 33
            // -> 36. A period of 4 s or less rounds back to itself, so it stays fixed.
            var newPeriodInMsec = Math.Round(KeepConnect_ReconnectPeriod.TotalSeconds * 1.1);
            // Growth stops once the next value would reach 4 hours (14400 s). The period then
            // keeps its last value below that.
            if (newPeriodInMsec < 4 * 60 * 60)
            {
                KeepConnect_ReconnectPeriod = TimeSpan.FromSeconds(newPeriodInMsec);
            }
            OzLogger.Log(ManagedConnection.LogSource, LogLevel.Medium, "[Keep connection] Next connection attempt will happen after " + KeepConnect_ReconnectPeriod.ToString() + ", at " + (OzDateTime.Now + KeepConnect_ReconnectPeriod).ToString("yyyy-MM-dd HH:mm:ss") + ".");
        }

        private void treatAsConnected()
        {
            //The first call comes from incoming packet, the second is the OnConnect...
            if (connectedSuccessfully)
            {
                return;
            }

            // The first sign of a working link restores the configured reconnect period, ending
            // the back-off.
            KeepConnect_ReconnectPeriod = TimeSpan.FromSeconds(Config.ReconnectPeriod_Sec);
            connectedSuccessfully = true;
        }

        private bool requestDisconnectIfNecessary()
        {
            // Zero is treated as 1 and written back into the config, so one unanswered heartbeat
            // is enough to drop the link.
            if (Config.DisconnectAfter_N_Unanswered == 0)
            {
                Config.DisconnectAfter_N_Unanswered = 1;
            }

            if (KeepAliveOutstandingRequests >= Config.DisconnectAfter_N_Unanswered)
            {
                OzLogger.Log(ManagedConnection.LogSource, LogLevel.High, "[Keepalive timeout] No response received for a keepalive request. Closing connection. " + ManagedConnection.ToString());

                ManagedConnection.ConnectionLost("Keepalive failed");
                // This runs after ConnectionLost so that it overrides any timestamp that this
                // class's disconnect handlers write if they run during that call.
                scheduleImmediateReconnect();

                return true;
            }
            return false;
        }
        #endregion

        #region reconnect

        private void configureReconnectPeriod(int sec)
        {
            // Reassigning Config with an unchanged ReconnectPeriod_Sec keeps the grown back-off.
            // The first call always sets the period, because it is still zero.
            if (KeepConnect_ReconnectPeriod.TotalSeconds != 0 && configuredReconnectPeriod == sec)
            {
                return;
            }

            KeepConnect_ReconnectPeriod = TimeSpan.FromSeconds(sec);
            configuredReconnectPeriod = sec;
        }

        private void scheduleImmediateReconnect()
        {
            // Backdating by the reconnect period plus 1 ms makes the strict ">" test in
            // KeepConnectionTryConnectIfNecessary pass on the next timer tick. With a 30 s period
            // and TickCount 100000, the stamp becomes 69999, and 100000 - 69999 = 30001 > 30000.
            KeepConnect_ConnectionLostTimeStamp = Environment.TickCount - (int)KeepConnect_ReconnectPeriod.TotalMilliseconds - 1;
        }

        /// <summary>
        /// KeepConnect_ConnectionLostTimeStamp is updated when a connection is lost and when an attempt is made to connect to the server.
        /// Otherwise it cannot be modified externally.
        /// </summary>

        private TimeSpan KeepConnect_ReconnectPeriod { get; set; }
        private int KeepConnect_ConnectionLostTimeStamp { get; set; }

        /// <summary>
        /// Sets the timestamp to reconnect to the server. Only for internal use.
        /// Having public access modifier hence used by Tests.
        /// </summary>
        public void KeepConnection_UpdateConnectionLostTimeStamp()
        {
            KeepConnect_ConnectionLostTimeStamp = Environment.TickCount;
        }

        private void KeepConnectionTryConnectIfNecessary()
        {
            lock (_keepConnectSync)
            {
                if (!Config.KeepConnectionEnabled)
                {
                    return;
                }

                var state = ManagedConnection.ConnectionState;

                //Already connected, no need for the keep alive connection mgmt.
                if (state == OzConnectionState.Connected)
                {
                    return;
                }
                if (state == OzConnectionState.Connecting)
                {
                    return;
                }
                if (ManagedConnection.DesiredConnectionState == OzDesiredConnectionState.Disconnected)
                {
                    return;
                }
                //state == OzConnectionState.Disconnected or Disconnecting at this point.

                int ticks = Environment.TickCount; //Env.TickCount is faster than DateTime.Now
                // Environment.TickCount wraps to negative after about 24.9 days. A current tick
                // below the stamp restarts the wait instead of producing a huge or negative
                // difference.
                if (ticks < KeepConnect_ConnectionLostTimeStamp)
                {
                    KeepConnection_UpdateConnectionLostTimeStamp();
                }

                //It restarts if the last time the OnDisconnect event occurred took longer than the current reconnectperiod
                if ((ticks - KeepConnect_ConnectionLostTimeStamp) > KeepConnect_ReconnectPeriod.TotalMilliseconds)
                {
                    connect();
                }
            }
        }

        private void connect()
        {
            if (!Config.KeepConnectionEnabled)
            {
                return;
            }

            string additionalDebugInfo = "";

            //Reset - this restarts the reconnect cycle. If there was KeepAlive_TooMuchOutstandingRequests, it can be too late to reset it here...
            KeepAliveOutstandingRequests = 0;

            if (ManagedConnection is OzP)
            {
                try
                {
                    additionalDebugInfo = ((OzP)ManagedConnection).LayerBelowToTheBottom.ToString();
                }
                catch
                {
                    //Do not let the reconnect to fail because of this... 
                    //We need reconnect if this info collection throws exception...
                }
            }
            OzLogger.Log(ManagedConnection.LogSource, LogLevel.Medium, "[Keep connection: " + CyneTraStrings.GetUsername(ManagedConnection.ID) + "] Reconnect requested because connection seems to be down. " + additionalDebugInfo);

            // The wait before the next attempt is counted from this attempt, not from the original
            // disconnect.
            KeepConnection_UpdateConnectionLostTimeStamp();
            ManagedConnection.Disconnect("");
            ManagedConnection.Connect();
        }

        /// <summary>
        /// Enables the automatic reconnecting.
        /// This means KeepAliveTimer will force the given connection object (managedConnection in the constructor) to connect automatically in case the connection becomes disconnected
        /// in the connection drop case.
        /// Also enables the keepalive pings.
        /// </summary>
        public void EnableConnectionManagement()
        {
            // Reconnects are switched on before the timer starts, and the lost timestamp is set to
            // now, so the first reconnect waits a full period.
            Config.KeepConnectionEnabled = true;
            KeepAliveEnabled = true;
            KeepConnection_UpdateConnectionLostTimeStamp();
        }

        /// <summary>
        /// Disables the automatic reconnecting. The remote endpoint will not attempt to reconnect as soon as the connection is broken.
        /// If keepalive pings are enabled, it disables those as well.
        /// </summary>
        public void DisableConnectionManagement()
        {
            // Reconnects run only from the timer's Elapsed handler, so stopping the timer also
            // stops them. Config.KeepConnectionEnabled keeps its value.
            KeepAliveEnabled = false;
        }

        /// <summary>
        /// Enables the keepalive pings.
        /// </summary>
        public void EnablePings()
        {
            Config.KeepalivePingsEnabled = true;
            KeepAliveEnabled = true;
        }

        /// <summary>
        /// Disables the keepalive pings.
        /// </summary>
        public void DisablePings()
        {
            // This stops the whole timer, so automatic reconnects stop as well.
            KeepAliveEnabled = false;
        }

        /// <summary>
        /// Resets the reconnectperiod to the default value from the config.
        /// </summary>
        public void ResetReconnectTimer()
        {
            // This restores the configured period after back-off growth. configuredReconnectPeriod
            // is left unchanged.
            KeepConnect_ReconnectPeriod = TimeSpan.FromSeconds(_config.ReconnectPeriod_Sec);
        }
        #endregion

        #region keepalive

        private bool KeepAliveEnabled
        {
            get
            {
                return _keepAliveEnabled;
            }
            set
            {
                if (value == _keepAliveEnabled)
                {
                    return;
                }

                lock (_keepAliveSync)
                {
                    if (value == _keepAliveEnabled)
                    {
                        return;
                    }

                    if (value) //Starts with enabling
                    {
                        // On enabling, the idle time starts at zero, so the first heartbeat waits
                        // a full period.
                        LastDataSentOrReceivedTick =  Environment.TickCount;
                    }

                    // The timer is stopped before it is started, so the Elapsed handler is
                    // attached only once.
                    stopKeepAliveTimer();

                    if (value) //Starts with enabling
                    {
                        startKeepAliveTimer();
                    }

                    _keepAliveEnabled = value;
                }
            }
        }

        private int LastDataSentOrReceivedTick { get; set; }
        /// <summary>
        /// A keepalive packet is send only if there was no communication in this time interval.
        /// Must be internally public so that its accessible from tests. Hence public.
        /// </summary>
        public void ResetDataSentOrReceivedTimer()
        {
            LastDataSentOrReceivedTick = Environment.TickCount;
        }

        /// <summary>
        /// Incremented when a keep_alive request packet is sent, and decremented when a response-packet received.
        /// Having public access modifier for testing purposes.
        /// </summary>
        public int KeepAliveOutstandingRequests { get; set; }

        private void KeepAliveSendPacketIfNecessary()
        {
            if (ManagedConnection.ConnectionState != OzConnectionState.Connected)
            {
                return;
            }

            if (!Config.KeepalivePingsEnabled)
            {
                return;
            }

            //This to avoid locking object that are likely to be overwritten later.

            if (keepAliveSending)
            {
                return;
            }

            // This shares _keepConnectSync with the reconnect check, so a heartbeat and a
            // reconnect decision never interleave.
            lock (_keepConnectSync)
            {
                if (keepAliveSending)
                {
                    return;
                }

                keepAliveSending = true;

                int ticks = Environment.TickCount; //Env.TickCount is faster than DateTime.Now

                if (ManagedConnection.ConnectionState != OzConnectionState.Connected)
                {
                    LastDataSentOrReceivedTick = ticks; //Blow off reconnecting line :)
                    keepAliveSending = false;
                    return;
                }

                // This handles the same TickCount wrap for the idle measurement. The idle time
                // starts again from now.
                if (ticks < LastDataSentOrReceivedTick)
                {
                    //Do not take this line of code out of the lock() block otherwise ticks and LastDataSentOrReceivedTick might be inconsistent!
                    LastDataSentOrReceivedTick = ticks;
                    keepAliveSending = false;
                    return;
                }

                //It sends a keepalive packet if the connection isn't closed and the last time the sendKeepAlivePacket method ran took longer than the current keepAlivePeriod
                if ((ticks - LastDataSentOrReceivedTick) > KeepAlivePeriod.TotalMilliseconds)
                {
                    //Do not take this line of code out of the lock() block otherwise ticks and LastDataSentOrReceivedTick might be inconsistent!
                    LastDataSentOrReceivedTick = ticks;

                    // The disconnect check runs before the counter is raised. With
                    // DisconnectAfter_N_Unanswered = 3, heartbeats go out at counts 0, 1 and 2.
                    // The idle period after the third heartbeat finds 3 >= 3 and drops the link.
                    if (!requestDisconnectIfNecessary())
                    {
                        KeepAliveOutstandingRequests++;
                        CallOnSubmitSkeepAlive();
                    }
                }
                keepAliveSending = false;
            }
        }

        private void resetState()
        {
            // This clears per-connection state. The idle and reconnect waits both restart from
            // now.
            connectedSuccessfully = false;
            keepAliveSending = false;
            KeepAliveOutstandingRequests = 0;
            KeepConnection_UpdateConnectionLostTimeStamp();
            ResetDataSentOrReceivedTimer();
        }
        #endregion

	#region timer

        private System.Timers.Timer _keepAliveTimer;
        
        private System.Timers.Timer KeepAliveTimer
        {
            // The timer is created lazily with a 2000 ms interval. A System.Timers.Timer repeats
            // by default, so all checks run every 2 s.
            get { return _keepAliveTimer ?? (_keepAliveTimer = new System.Timers.Timer(2000)); }
        }

        private void startKeepAliveTimer()
        {
            if (KeepAliveTimer.Enabled)
            {
                return;
            }

            // The KeepAliveTimer getter above has created the timer, so _keepAliveTimer is not
            // null here.
            lock (_keepAliveTimer)
            {
                if (_keepAliveTimer.Enabled)
                {
                    return;
                }
                _keepAliveTimer.Enabled = true;
                // The handler is removed before it is added, so repeated starts never attach it
                // twice.
                _keepAliveTimer.Elapsed -= _keepAliveTimer_Elapsed;
                _keepAliveTimer.Elapsed += _keepAliveTimer_Elapsed;
            }
        }

        private void stopKeepAliveTimer()
        {
            if (!KeepAliveTimer.Enabled)
            {
                return;
            }

            lock (_keepAliveTimer)
            {
                if (!_keepAliveTimer.Enabled)
                {
                    return;
                }
                _keepAliveTimer.Elapsed -= _keepAliveTimer_Elapsed;
                _keepAliveTimer.Enabled = false;
            }
        }

        private bool _keepAliveInProgress;
        private void _keepAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!_keepAliveEnabled)
            {
                return;
            }

            // Elapsed fires on thread pool threads and can overlap if one pass takes longer than 2
            // s. Overlapping passes are skipped.
            if (_keepAliveInProgress)
            {
                return;
            }
            _keepAliveInProgress = true;

            try
            {
                // Reconnect is checked before the heartbeat. A heartbeat is sent only when the
                // state is Open, so it never goes out on a link that is still reconnecting.
                KeepConnectionTryConnectIfNecessary();
                KeepAliveSendPacketIfNecessary();
            }
            catch
            {
                //Don't allow exceptions!
                //The Elapsed event is raised on a ThreadPool thread!
                //Do not let unexpected crashes!
            }
            _keepAliveInProgress = false;
        }
        #endregion

	#region events
        /// <summary>
        /// Fires whenever a PDU requested to send by KeepAliveTimer.
        /// </summary>
        public event EventHandler<OzEventArgs<IOzConnectionManagement>> OnSubmitKeepalive;
	#endregion
        #region eventhandling

        private void CallOnSubmitSkeepAlive()
        {
            OnSubmitKeepalive.Raise(ManagedConnection, new OzEventArgs<IOzConnectionManagement>(ManagedConnection));
        }

        /// <summary>
        /// The associated SMSC shall call this when receives a heartbeat PDU...
        /// </summary>
        public void KeepAliveResponseReceived()
        {
            // A response clears all outstanding requests, not just one.
            KeepAliveOutstandingRequests = 0;
        }

        #endregion
    }
}
