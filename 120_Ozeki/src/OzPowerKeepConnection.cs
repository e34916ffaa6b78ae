/*
 * Keeps the owning connection under a keepalive timer whose settings come from the public
 * KeepConnectionConfig field. By default that field keeps the connection without pings and uses a
 * 15-second reconnect period. GetReadyForConnect starts the timer, and GetReadyForDisConnect or
 * disposal disposes it. Both are skipped when the config turns off keeping and pings. A lock with
 * a double null check keeps at most one timer alive.
 */
using Newtonsoft.Json;
using System;

namespace Ozeki
{
    /// <summary>
    /// Keeps the connection when reaching a timeout.
    /// </summary>
    [OzA_NiceTypeName("Keep connection", ShortName = "Keep connection")]
    [OzA_Icon("OzIcon_manufacturing/001-maintenance.svg")]
    [System.Runtime.Serialization.DataContract(Name = "OzPowerKeepConnection", Namespace = "Ozeki")]
    public class OzPowerKeepConnection : OzPower
    {
        private Object keepaliveLock;

        /// <summary>
        /// This is a direct cast, so an owner that does not implement IOzConnectionManagement
        /// throws InvalidCastException when read; a null owner yields null.
        /// </summary>
        protected IOzConnectionManagement ManagedConnection => (IOzConnectionManagement)this.Owner;

        private OzKeepAliveTimer _keepAliveTimer;

        /// <summary>
        /// The flags are read on every enable and disable, and this same object is handed to the
        /// timer when it is created.
        /// </summary>
        public OzConf_KeepAliveTimer KeepConnectionConfig;

        public OzPowerKeepConnection() : base()
        {
            this.keepaliveLock = new object();

            // Built in the constructor so a config exists before any connect call reads it.
            this.KeepConnectionConfig = this.createKeepaliveConfig();
        }

        protected OzConf_KeepAliveTimer createKeepaliveConfig()
          => new OzConf_KeepAliveTimer()
          {
              KeepalivePingsEnabled = false,
              KeepConnectionEnabled = true,
              ReconnectPeriod_Sec = 15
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
            // When both flags are false, for example KeepConnectionEnabled false and
            // KeepalivePingsEnabled false, no timer is created and the connection stays unmanaged.
            if (false == this.KeepConnectionConfig.KeepConnectionEnabled && false == this.KeepConnectionConfig.KeepalivePingsEnabled)
                return;

            if (null != this._keepAliveTimer)
                return; // probably already enabled

            // The recheck inside the lock stops two concurrent connects from each creating a
            // timer.
            lock (this.keepaliveLock)
            {
                if (null != this._keepAliveTimer)
                    return; // probably already enabled

                this._keepAliveTimer = new OzKeepAliveTimer(this.ManagedConnection, this.KeepConnectionConfig);
                _keepAliveTimer.EnableConnectionManagement();

                OzLogger.Log(this.M.LogSource, LogLevel.DetailedInfo, $"Connection maintenance enabled for {this.ManagedConnection.ID}.");
            }
        }

        private void disableKeepalive()
        {
            // This is the same test as on enable, so with both flags off teardown is skipped as
            // well.
            if (false == this.KeepConnectionConfig.KeepConnectionEnabled && false == this.KeepConnectionConfig.KeepalivePingsEnabled)
                return;

            if (null == this._keepAliveTimer)
                return; // probably already disabled

            lock (this.keepaliveLock)
            {
                if (null == this._keepAliveTimer)
                    return; // probably already disabled

                this._keepAliveTimer.Dispose();
                this._keepAliveTimer = null;

                // The log message needs ManagedConnection.ID, so it is skipped when there is no
                // owner; the timer is already gone at this point.
                if (null == this.ManagedConnection)
                    return;

                OzLogger.Log(this.M.LogSource, LogLevel.DetailedInfo, $"Connection maintenance disabled for {this.ManagedConnection.ID}.");
            }
        }

        protected override void SafeDispose()
        {
            base.SafeDispose();
            // Base disposal runs first, then the timer is torn down under the same rules as a
            // disconnect.
            this.disableKeepalive();
        }

    }
}
