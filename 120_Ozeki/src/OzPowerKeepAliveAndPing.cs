/*
 * Attaches a keepalive timer to the owning connection while it is connected, and turns each
 * keepalive the timer submits into an OnSubmitKeepalivePacket event whose sender is the owner.
 * GetReadyForConnect creates the timer with both pings and connection keeping switched on.
 * GetReadyForDisConnect and disposal unhook the handler and dispose the timer. Creation and
 * teardown share one lock and a double null check, so repeated or concurrent calls leave at most
 * one timer.
 */
using Newtonsoft.Json;
using System;


namespace Ozeki
{
    /// <summary>
    /// Keepalive functionality.
    /// </summary>
    [OzA_NiceTypeName("Keep alive", ShortName = "Keep alive")]
    [OzA_Icon("OzIcon_manufacturing/001-maintenance.svg")]
    [System.Runtime.Serialization.DataContract(Name = "OzPowerKeepAliveAndPing", Namespace = "Ozeki")]
    public class OzPowerKeepAliveAndPing : OzPower
    {
        private Object keepaliveLock;

        /// <summary>
        /// Owner is cast with as, so an owner that does not implement the interface yields null
        /// here, and that null is what the timer receives.
        /// </summary>
        protected IOzConnectionManagement ConnectionManagementProvider => Owner as IOzConnectionManagement;

        private OzKeepAliveTimer _keepAliveTimer;

        public OzPowerKeepAliveAndPing() : base()
        {
            this.keepaliveLock = new object();
        }

        protected virtual OzConf_KeepAliveTimer createKeepaliveConfig()
           => new OzConf_KeepAliveTimer()
           {
               KeepalivePingsEnabled = false,
               KeepConnectionEnabled = true
           };

        public override void GetReadyForConnect()
        {
            this.enableKeepalive();
        }

        public override void GetReadyForDisConnect()
        {
            this.disableKeepalive();
        }

        private void enableKeepalive()
        {
            // This timer always runs with pings and connection keeping both enabled.
            var conf = new OzConf_KeepAliveTimer()
            {
                KeepalivePingsEnabled = true,
                KeepConnectionEnabled = true
            };

            // The unlocked check avoids the lock in the common case. The check inside the lock
            // decides, because another thread may create the timer between the two checks.
            if (null != this._keepAliveTimer)
                return; // probably already enabled

            lock (this.keepaliveLock)
            {
                if (null != this._keepAliveTimer)
                    return; // probably already enabled

                this._keepAliveTimer = new OzKeepAliveTimer(this.ConnectionManagementProvider, conf);
                // The handler is attached before management starts, so it is in place for the
                // first submit.
                _keepAliveTimer.OnSubmitKeepalive += keepAliveManager_OnSubmitKeepalive;
                _keepAliveTimer.EnableConnectionManagement();

                OzLogger.Log(this.M.LogSource, LogLevel.DetailedInfo, $"Connection maintenance enabled.");
            }
        }

        private void disableKeepalive()
        {
            if (null == this._keepAliveTimer)
                return; // probably already disabled

            lock (this.keepaliveLock)
            {
                if (null == this._keepAliveTimer)
                    return; // probably already disabled

                // Detaching first means a disposed timer can no longer reach
                // OnSubmitKeepalivePacket. Setting the field to null lets a later connect build a
                // fresh timer.
                _keepAliveTimer.OnSubmitKeepalive -= keepAliveManager_OnSubmitKeepalive;
                this._keepAliveTimer.Dispose();
                this._keepAliveTimer = null;

                OzLogger.Log(this.LogSource, LogLevel.DetailedInfo, $"Connection maintenance disabled.");
            }
        }

        private void keepAliveManager_OnSubmitKeepalive(object sender, OzEventArgs<IOzConnectionManagement> e)
        {
            this.CallOnSubmitKeepalivePacket();
        }


        public event EventHandler OnSubmitKeepalivePacket;
        protected void CallOnSubmitKeepalivePacket()
        {
            // Listeners receive the owner as sender, not this power.
            this.OnSubmitKeepalivePacket.Raise(this.Owner, EventArgs.Empty);
        }

        protected override void SafeDispose()
        {
            base.SafeDispose();
            // Runs after base disposal. It returns at once when no timer exists, so disposing
            // after a disconnect does nothing further.
            this.disableKeepalive();
        }

    }
}
