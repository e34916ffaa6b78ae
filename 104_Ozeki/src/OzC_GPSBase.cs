/*
 * Base GPS connection that keeps the latest reading in CurrentPosition, shows it as four detail
 * labels, and forwards positions as messages. A new reading comes in through CallGPSDataReceived,
 * which swaps CurrentPosition, raises property-change notices for changed values, and then fires
 * OnGPSDataReceived. Outgoing messages pass through SendPosition, which checks the forwarding flag
 * and the format, and then SendGPSData, which enforces the MaxRate gap using _lastMsgTime. A
 * "read" message is answered with the current position. Adding a subscription turns on forwarding,
 * connects, and after a short delay pushes the current position.
 */
using System;
using System.Data;
using System.Runtime.Serialization;
using System.Timers;
using System.Xml.Serialization;

using Ozeki.Common;

namespace Ozeki
{
    [OzA_NiceTypeName("GPS", ShortName = "GPS")]
    [OzA_Icon(GPSIcon, Mini16x16 = GPSIcon)]
    [DataContract(Name = "OzC_GPSBase", Namespace = nameof(Ozeki))]
    [OzA_FormHeader(DescriptionLabel = "Configure your GPS receiver. This can be an USB GPS or a serial/SPI/i2C GPS supporting the NMEA protocol.")]
    [OzA_Description("GPS receiver forwards GPS data containing coordinates and the number of satellites to OZEKI.\r\n                        For prompt GPS coordinates the GPS receiver must see at least 4 satellites.\r\n                        The receiver will send prompt information to OZEKI using GGA (Global Positioning System Fix Data) protocol.\r\n                        Example message using the GGA protocol:<br/>\r\n                        $GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47<br/>\r\n                        You can read more about GGA protocol on the internet.", Description100 = "GPS receiver forwards GPS data containing coordinates and satellite information to OZEKI.")]
    public class OzC_GPSBase : OzC_Chat, IOzTestFormProvider, IOzChat, IOzChatFriendListMember, IOzTabpageIndexProvider
    {
        #region methods
        /// <summary>
        /// The name is built from the given type together with this instance.
        /// </summary>
        public override string CreateName(Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }

        #endregion


        #region constants
        /// <summary>
        /// Shared with the derived class, whose attributes reuse this icon name.
        /// </summary>
        protected const string GPSIcon = "GPSTypeIcon.svg";
        #endregion // constants

        #region data fields
        /// <summary>
        /// Set at init and after each send. A send within MaxRate seconds of init is therefore
        /// dropped too.
        /// </summary>
        private DateTime _lastMsgTime;
        #endregion

        #region events

        /// <summary>
        /// Raised after CurrentPosition is updated. Exceptions thrown by handlers are logged rather
        /// than passed back.
        /// </summary>
        public event EventHandler<OzGPSDataArgs> OnGPSDataReceived;

        public void CallGPSDataReceived(OzGPSData data)
        {
            if (data == null)
                return;

            // The previous value is kept so RefreshValues can tell which displayed values changed.
            var prev = CurrentPosition;
            CurrentPosition = data;

            // Must run after CurrentPosition is assigned, because RefreshValues and the label
            // getters read the new value.
            RefreshValues(prev);

            OzEventArgsExtension.Raise(
                OnGPSDataReceived,
                this,
                new OzGPSDataArgs(data),
                exception => OzLogger.Log(M.LogSource, LogLevel.Error, @"Could not perform OnGPSData received event. " + exception.Message));
        }
        #endregion //EVENTS

        #region PROPERTIES

        /// <summary>
        /// Null until the first reading arrives. Until then the labels show "Unknown" and "read"
        /// replies "Unknown".
        /// </summary>
        public OzGPSData CurrentPosition { get; protected set; }

        public override OzConnectionMode ConnectionMode
        {
            get { return OzConnectionMode.Listener; }
        }

        [OzA_Form("Config", TabPage = "General")]
        public new OzConf_C_MeasureDevice Config
        {
            get
            {
                return (OzConf_C_MeasureDevice)base.Config;
            }

            set
            {
                base.Config = value;
            }
        }

        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_C_MeasureDevice();
        }
        #endregion //PROPERTIES


        #region SafeDispose

        /// <summary>
        /// Removes the handler added in CreatePowers. A fresh delegate for the same method on this
        /// instance compares equal, so the removal matches.
        /// </summary>
        protected override void SafeDispose()
        {
            if (PowerHost.HasPower<OzPowerSubscribers>())
            {
                PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.OnItemAdded -= new EventHandler<OzEventArgs<OzSubscription>>(SubscriptionManager_OnItemAdded);
            }

            base.SafeDispose();
        }
        #endregion

        #region this-connectio specific PRIVATE

        /// <summary>
        /// The first reading notifies all four labels. Later ones notify only the values that
        /// differ, and the doubles are compared exactly.
        /// </summary>
        private void RefreshValues(OzGPSData previous)
        {
            if (CurrentPosition == null) return;
            if (previous == null)
            {
                CallOnPropertyChanged(nameof(Longitude));
                CallOnPropertyChanged(nameof(Latitude));
                CallOnPropertyChanged(nameof(Altitude));
                CallOnPropertyChanged(nameof(Satellites));
                return;
            }

            if (CurrentPosition.Longitude != previous.Longitude)
                CallOnPropertyChanged(nameof(Longitude));

            if (CurrentPosition.Latitude != previous.Latitude)
                CallOnPropertyChanged(nameof(Latitude));

            if (CurrentPosition.Altitude != previous.Altitude)
                CallOnPropertyChanged(nameof(Altitude));

            if (CurrentPosition.NumberOfSats != previous.NumberOfSats)
                CallOnPropertyChanged(nameof(Satellites));
        }
        #endregion

        #region DETAILS

        /// <summary>
        /// N8 uses the current culture and eight decimals, so 48.1173 is shown as "48.11730000°".
        /// </summary>
        [OzA_Details_ControlTable(Name = "Latitude", Section = "GPS Data", Type = typeof(OzGPC_Label))]
        public string Latitude
        {
            get
            {
                if (CurrentPosition != null)
                    return CurrentPosition.Latitude.ToString("N8") + "°";
                return "Unknown";
            }
        }

        [OzA_Details_ControlTable(Name = "Longitude", Section = "GPS Data", Type = typeof(OzGPC_Label))]
        public string Longitude
        {
            get
            {
                if (CurrentPosition != null)
                    return CurrentPosition.Longitude.ToString("N8") + "°";
                return "Unknown";
            }
        }

        [OzA_Details_ControlTable(Name = "Altitude", Section = "GPS Data", Type = typeof(OzGPC_Label))]
        public string Altitude
        {
            get
            {
                // Uses the current culture's default format, so 545.4 is shown as "545.4m".
                if (CurrentPosition != null)
                    return CurrentPosition.Altitude.ToString() + "m";
                return "Unknown";
            }
        }

        [OzA_Details_ControlTable(Name = "Satellites", Section = "GPS Data", Type = typeof(OzGPC_Label))]
        public string Satellites
        {
            get
            {
                if (CurrentPosition != null)
                    return CurrentPosition.NumberOfSats.ToString();
                return "Unknown";
            }
        }

        #endregion // DETAILS

        #region METHODS

        /// <summary>
        /// The reply is sent through Out_ToEngine with the incoming task. Any text other than
        /// "read", in any letter case, goes to the base handling.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            // System messages are not for this connection
            if (task.Message.IsSystemMessage())
                return OzProcResult.Processed;

            // System commands are always different from a user command. So we can assume that a user command is only string data
            if (task.Message.Text.ToLowerInvariant() == "read")
            {
                Out_ToEngine(task, this.GetCurrentPosition());
                return OzProcResult.Processed;
            }

            return base.In(task);
        }

        /// <summary>
        /// Forwards only when enabled, and only the form matching MsgType: parsed data in Ozeki
        /// and GPS mode, raw text in NMEA mode; other combinations send nothing.
        /// </summary>
        protected void SendPosition(OzGPSData gpsdata, string originalPDU)
        {
            // Off by default in OzConf_C_MeasureDevice until a subscription is added or the user
            // enables it.
            if (!Config.EnableUnconditionalForward)
                return;

            // Raw-sentence calls pass null data, so they never match this branch.
            if (gpsdata != null && (Config.MsgType == OzConf_C_MeasureDevice.MessageType.Ozeki || Config.MsgType == OzConf_C_MeasureDevice.MessageType.GPS))
            {
                SendGPSData(gpsdata.ToString());
                return;
            }

            if (!string.IsNullOrEmpty(originalPDU) && Config.MsgType == OzConf_C_MeasureDevice.MessageType.NMEA)
            {
                SendGPSData(originalPDU);
                return;
            }
        }

        /// <summary>
        /// Throttles all outgoing position messages. With MaxRate 5 and a last send at 10:00:00, a
        /// call at 10:00:05 is dropped because last+5 &gt;= now, while a call a moment later goes
        /// out.
        /// </summary>
        protected void SendGPSData(string msg)
        {
            DateTime now = OzDateTime.Now;
            if (_lastMsgTime.AddSeconds(Config.MaxRate) >= now) return;

            // The timestamp is updated only when a message is actually sent, so dropped calls do
            // not extend the wait.
            _lastMsgTime = OzDateTime.Now;
            Msg.Qm.Out.ClearOutbox();
            Out_ToEngine(msg);
        }

        private string GetCurrentPosition()
        {
            if (CurrentPosition != null)
                return CurrentPosition.ToString();
            else
                return "Unknown";
        }

        /// <summary>
        /// Selects the second tab page by default.
        /// </summary>
        public int GetDefaultTabIndex()
        {
            return 1;
        }

        /// <summary>
        /// The test view is a map control bound to this connection and its event.
        /// </summary>
        public override OzGPC GetTestGPC()
        {
            return new OzGPC_GPSMap(this);
        }
        #endregion //METHODS

        public OzC_GPSBase()
        {
        }

        #region Init Done

        /// <summary>
        /// Sealed so that derived classes hook in through PerformInitLoadedOrCreated3, and the
        /// throttle time is reset before they run.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            _lastMsgTime = OzDateTime.Now;
            PerformInitLoadedOrCreated3(createAction);
        }
        #endregion //Init Done

        #region power

        protected override void CreatePowers()
        {
            base.CreatePowers();

            // Subscribes only when the subscribers power exists. SafeDispose undoes this under the
            // same check.
            if (PowerHost.HasPower<OzPowerSubscribers>())
            {
                PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.OnItemAdded += new EventHandler<OzEventArgs<OzSubscription>>(SubscriptionManager_OnItemAdded);
            }
        }

        protected virtual void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
        }

        /// <summary>
        /// Each added subscription sets both flags on the config object, connects, and starts
        /// GPSData. A null Config skips all of this.
        /// </summary>
        private void SubscriptionManager_OnItemAdded(System.Object sender, OzEventArgs<OzSubscription> e)
        {
            if (Config == null)
                return;

            Config.ConnectOnStartup = true;
            Config.EnableUnconditionalForward = true;

            Connect();
            GPSData();
        }
        #endregion //power

        /// <summary>
        /// Runs on a background job. It waits 2 seconds, refreshes the connection state, and sends
        /// only if connected. It calls SendGPSData directly, so the MsgType check is skipped and
        /// the "lat;lng;alt;sats" text or "Unknown" is sent, still subject to MaxRate.
        /// </summary>
        private void GPSData()
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync(nameof(OzC_GPSBase) + "/" + nameof(GPSData),
                () =>
                {
                    System.Threading.Thread.Sleep(2000);
                    OzConnectionManager.Instance.MasterUpdate(this, false);
                    if (this.ConnectionState != OzConnectionState.Connected)
                    {
                        OzLogger.Log(M.LogSource, LogLevel.Warning, "The GPS is not connected.");
                        return;
                    }
                    SendGPSData(GetCurrentPosition());
                });
        }
    }
}
