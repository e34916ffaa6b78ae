using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The base class for keep alive protocols with virtual methods to modify their built-in behavior.
    /// It is also possible to use this layer, but it is recommended to use its descendant classes instead.
    /// </summary>
    [DataContract(Name = "OzP_KeepAlive", Namespace = "Ozeki")]
    public class OzP_KeepAlive : OzP
    {
        private OzKeepAliveTimer _keepAliveTimer;


        /// <summary>
        /// Timer configuration and management classfor KeepAlive and Reconnection functionality. 
        /// </summary>
        public OzKeepAliveTimer KeepAliveTimer
        {
            get
            {
                // The timer is created lazily on first access, so any member that touches
                // KeepAliveTimer creates it even if keep-alive is never configured.
                if (_keepAliveTimer == null)
                {
                    _keepAliveTimer = new OzKeepAliveTimer(this, null);
                    _keepAliveTimer.OnSubmitKeepalive += _keepAliveManager_OnSubmitKeepalive;
                }

                return _keepAliveTimer;
            }
        }

        void _keepAliveManager_OnSubmitKeepalive(object sender, OzEventArgs<IOzConnectionManagement> e)
        {
            // The base implementation sends nothing, so derived classes override
            // KeepAlivePacketSendToLayerBelow to supply the actual ping.
            KeepAlivePacketSendToLayerBelow();
        }

        public override string ToString()
        {
            return "Keepalive layer (" + ID + ")";
        }



        /// <summary>
        /// Gets configuration options and flags specific to this protocol layer.
        /// </summary>
        public IOzConfKeepAlive ConfigKeepAlive
        {
            get
            {
                // This is null when Config does not implement IOzConfKeepAlive, and the members
                // that read TimerConfig from it assume it does.
                return Config as IOzConfKeepAlive;
            }
        }

        /// <summary>
        /// Before connecting to the lower layer this method is called.
        /// </summary>
        protected sealed override void CallOnConnecting()
        {
            // The derived hook runs before the enable checks, so it is called even when both
            // keep-connection and pings are disabled.
            CallOnConnecting2();

            // With neither feature enabled this returns early, so the timer config is not copied
            // and the desired state is left unchanged; the base connecting logic still runs.
            if (!ConfigKeepAlive.TimerConfig.KeepConnectionEnabled && !ConfigKeepAlive.TimerConfig.KeepalivePingsEnabled)
            {
                base.CallOnConnecting();
                return;
            }

            // The timer must receive the configuration before connection management or pings are
            // enabled, otherwise it would start with whatever configuration it held before.
            setupTimerConfig();

            if (ConfigKeepAlive.TimerConfig.KeepConnectionEnabled)
            {
                DesiredConnectionState = OzDesiredConnectionState.Connected;
                KeepAliveTimer.EnableConnectionManagement();
            }

            if (ConfigKeepAlive.TimerConfig.KeepalivePingsEnabled)
            {
                KeepAliveTimer.EnablePings();   
            }

            base.CallOnConnecting();
        }

        protected virtual void CallOnConnecting2()
        {
        }

        /// <summary>
        /// Connects to the lower layer returning the connection state after the call.
        /// </summary>
        /// <returns>Connection state after the call.</returns>
        protected override OzConnectionState PerformConnect()
        {
            return base.PerformConnect();
        }


        /// <summary>
        /// Connects to the lower layer in a managed way returning the connection state after the call.
        /// If already connected it reconnects.
        /// </summary>
        /// <param name="timerConfig">Timer Configuration if configuration in Config.TimerConfig is not used. It Also overwrites the currently set configuration and resets the timer.</param>
        /// <returns>Connection state after the call.</returns>
        public OzConnectionState ConnectManaged(OzConf_KeepAliveTimer timerConfig = null)
        {
            setupTimerConfig(timerConfig);

            // Resetting the reconnect timer before enabling management means a managed connect
            // starts a fresh reconnect interval instead of continuing an earlier one.
            KeepAliveTimer.ResetReconnectTimer();

            DesiredConnectionState = OzDesiredConnectionState.Connected;
            KeepAliveTimer.EnableConnectionManagement();
            Connect();

            return ConnectionState;
        }

        /// <summary>
        /// Connects to the lower layer in a managed way returning the connection state after the call.
        /// If already connected it reconnects.
        /// It waits until the connection process is finished.
        /// </summary>
        /// <param name="timerConfig">Timer Configuration if configuration in Config.TimerConfig is not used. It Also overwrites the currently set configuration and resets the timer.</param>
        /// <returns>Connection state after the call.</returns>
        public bool ConnectAndWaitManaged(OzConf_KeepAliveTimer timerConfig = null)
        {
            setupTimerConfig(timerConfig);

            KeepAliveTimer.ResetReconnectTimer();      
            DesiredConnectionState = OzDesiredConnectionState.Connected;
            KeepAliveTimer.EnableConnectionManagement();
            return ConnectAndWait();
        }




        /// <summary>
        /// A non-null argument replaces the stored configuration; when neither exists a default one
        /// is created, so TimerConfig is never null after this call.
        /// </summary>
        void setupTimerConfig(OzConf_KeepAliveTimer timerConfig = null)
        {
            if (timerConfig != null)
                ConfigKeepAlive.TimerConfig = timerConfig;

            if (ConfigKeepAlive.TimerConfig == null)
                ConfigKeepAlive.TimerConfig = new OzConf_KeepAliveTimer();

            KeepAliveTimer.Config = ConfigKeepAlive.TimerConfig;
        }



        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            // Any incoming data counts as activity, so the keep-alive ping interval restarts and
            // no ping is sent while traffic is flowing.
            KeepAliveTimer.ResetDataSentOrReceivedTimer();
            return base.ProcessDataReceivedFromLayerBelow(ref data); //passing it to layer above
        }


        /// <summary>
        /// Protected method for sending the data object to the layer below.
        /// </summary>
        /// <param name="data">Object type data to be sent to the layer below.</param>
        /// <returns>Process result of the data sending.</returns>
        protected override OzProcResult PerformSendData(object data,
            out string transferReferenceIDorErrorMessage)
        {
            // Outgoing data also counts as activity and postpones the next keep-alive ping.
            KeepAliveTimer.ResetDataSentOrReceivedTimer();
            return base.PerformSendData(data, out transferReferenceIDorErrorMessage); //pass data to layer below
        }

        /// <summary>
        /// Before disconnecting from the lower layer this method is called.
        /// </summary>
        protected sealed override void CallOnDisconnecting()
        {
            // When keep-connection is enabled, a disconnect does not change the desired state, so
            // the timer can bring the connection back online.
            if (!ConfigKeepAlive.TimerConfig.KeepConnectionEnabled)
            {
                DesiredConnectionState = OzDesiredConnectionState.Disconnected;

                KeepAliveTimer.DisableConnectionManagement();
            }

            base.CallOnDisconnecting();
        }

        /// <summary>
        /// Disconnects from the lower layer.
        /// </summary>
        protected override void PerformDisconnect()
        {
            base.PerformDisconnect();
        }

        /// <summary>
        /// Disconnects from the lower layer in a managed way.
        /// </summary>
        /// <param name="permanentDisconnect">Disables future automatic reconnection attempts. Set this value to True only when it is really needed.</param>
        public void DisconnectManaged(bool permanentDisconnect = true)
        {
            if (permanentDisconnect)
            {
                // The desired state is set to Offline and management disabled before
                // disconnecting, so the timer does not start a reconnect in reaction to this
                // disconnect.
                DesiredConnectionState = OzDesiredConnectionState.Disconnected;
                KeepAliveTimer.DisableConnectionManagement();
                Disconnect();
            }
            else
            {
                // A temporary disconnect sets the desired state back to Online after
                // disconnecting, so connection management, which stays enabled, can reconnect
                // later.
                Disconnect();
                DesiredConnectionState = OzDesiredConnectionState.Connected;
            }
        }

        /// <summary>
        /// Disconnects from the lower layer in a managed way, disabling connection management. 
        /// </summary>
        public void DisconnectAndWaitManaged()
        {
            // Connection management is disabled first so the disconnect is not followed by an
            // automatic reconnect; the desired state itself is not changed here.
            KeepAliveTimer.DisableConnectionManagement();
            Disconnect();
        }




        /// <summary>
        /// Creates an instance of the class with the given information.
        /// </summary>
        public OzP_KeepAlive()
            : base("P:KeepAlive")
        {

        }

        /// <summary>
        /// Creates an instance of the class with the given information.
        /// </summary>
        public OzP_KeepAlive(OzConf_P_KeepAlive conf)
            : base(conf, "P:KeepAlive (" + conf.Name + ")")
        {

        }


        protected override void DisposeWithoutLock()
        {
            disposeKeepAlive();

            base.DisposeWithoutLock();
        }

        void disposeKeepAlive()
        {
            // Only a timer that was actually created is unsubscribed and disposed; setting the
            // field to null lets a later access create a new one.
            if (_keepAliveTimer == null)
                return;

            // The handler is removed before disposal so the disposed timer keeps no reference back
            // to this layer.
            _keepAliveTimer.OnSubmitKeepalive -= _keepAliveManager_OnSubmitKeepalive;
            _keepAliveTimer.Dispose();
            _keepAliveTimer = null;
        }


        /// <summary>
        /// Sends a keep alive packet to the layer below.
        /// </summary>
        protected virtual void KeepAlivePacketSendToLayerBelow()
        {

        }

        /// <summary>
        /// Informs keep alive timer about successfully received keep alive packet. 
        /// </summary>
        public void KeepAliveResponseOk()
        {
            // Derived classes call this when a keep-alive response arrives, so the timer registers
            // the reply.
            KeepAliveTimer.KeepAliveResponseReceived();
        }
    }
}
