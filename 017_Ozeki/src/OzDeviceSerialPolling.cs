/*
 * Polling sensor device: on a timer it sends "getvalue", reads the number from the "getvalue_resp"
 * reply, raises OnValueChanged, and decides whether to pass the reading on as a message. The timer
 * runs between connect and disconnect and is restarted on each config update. Forwarding rules are
 * tried in a fixed order: every poll, crossing above, crossing below, then significant change. The
 * first rule that fires sends the reading and the rest are skipped. A "configure" message can
 * switch these rules on from its numeric tags. previousReading carries the last reading from call
 * to call and is -1 before the first one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;


namespace Ozeki
{
    [Serializable]
    [OzA_Abstract]
    [OzA_NiceTypeName("Sensor", ShortName = "Sensor")]
    [OzA_Icon("USBIcon.svg", Mini16x16 = "")]
    [DataContract(Name = "DeviceSerialPolling", Namespace = "Ozeki")]
    public class OzDeviceSerialPolling : OzC_DeviceSerial, IOzSensorValueChange
    {
        #region SMS

        /// <summary>
        /// Message content that In treats as a configuration request rather than as ordinary input.
        /// </summary>
        public const string MSG_Configure = "configure";

        /// <summary>
        /// Tag keys read by Configure, each with a numeric value. For example, reportPeriodic=30
        /// turns on polling every 30 seconds.
        /// </summary>
        public const string TAG_ReportPeriodic = "reportPeriodic";

        public const string TAG_ReportChange = "reportChange";

        /// <summary>
        /// Keys are matched exactly, case included, by the switch in Configure, so "reportabove"
        /// must be lower case while "reportChange" is mixed case.
        /// </summary>
        public const string TAG_ReportAbove = "reportabove";

        public const string TAG_ReportBelow = "reportbelow";

        #endregion

        


        /// <summary>
        /// Content must equal "configure" exactly. Anything else, and every other message, goes to
        /// the base handler.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask messageDeliveryTask)
        {
            if (messageDeliveryTask.ContentAsString == MSG_Configure)
            {
                Configure(messageDeliveryTask.Message.Tags.GetTagsCopy());
                return OzProcResult.Success;
            }

            return base.In(messageDeliveryTask);
        }

        private double previousReading = -1;

        /// <summary>
        /// Serializers skip field initializers, and this field is not a DataMember, so the -1 "no
        /// reading yet" marker is set again on deserialization.
        /// </summary>
        [OnDeserializing]
        private void resetPreviousReading(StreamingContext context)
        {
            previousReading = -1;
        }

        /// <summary>
        /// Logic to decide what to be done with the value.
        /// </summary>
        /// <param name="value"></param>
        protected virtual void CallMessageEvent_OnValueChange(object value)
        {
            // Try converting value to double.
            // As the remote sensor is decentralized you can not 
            // trust the data. It might to be corrupted or manipulated.
            double doubleValue;
            if (!value.ToString().TryToDoubleInvariant(out doubleValue))
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Invalid value received from sensor: '" + value.ToString() + "'");
                return;
            }

            // Set initial value if was not set before
            if (previousReading == -1)
                previousReading = doubleValue;


            // At most one message is sent per reading, and every-poll, when on, prevents all the
            // threshold rules.
            if (!messageOnEveryPoll(doubleValue))
                if (!messageIfAbove(doubleValue))
                    if (!messageIfBelow(doubleValue))
                        messageIfSignificantChange(doubleValue);

            // Updated whether or not anything was sent, so each check compares with the reading
            // just before it.
            previousReading = doubleValue;
        }

        protected bool messageIfSignificantChange(double value)
        {
            if (Config.MessageIfSignificantChange)
            {
                // Comparisons are strict. With previous 50 and threshold 5, readings of 45 or 55
                // send nothing, while 44.9 or 55.1 send.
                if (value < previousReading - Config.SignificantChangeThreshold ||
                    value > previousReading + Config.SignificantChangeThreshold)
                {
                    OzLogger.Log(M.LogSource, LogLevel.Debug, "Value has significantly changed. "
                        + "Previous reading:" + previousReading.ToString()
                        + ". Current reading:" + value.ToString()
                        + ". Threshold: '" + Config.SignificantChangeThreshold.ToString() + "'");

                    sendReading(value);
                    return true;
                }
            }

            return false;
        }


        protected bool messageIfBelow(double value)
        {
            // Fires only on a downward crossing. With threshold 20, 21 followed by 19 sends; 19
            // followed by 18 does not.
            if (Config.MessageIfBelow && value < Config.BelowThreshold && previousReading >= Config.BelowThreshold)
            {
                OzLogger.Log(M.LogSource, LogLevel.Debug, "Value is below threshold: '" + value.ToString() + "'");
                sendReading(value);
                return true;
            }

            return false;
        }

        protected bool messageIfAbove(double value)
        {
            // Fires only on an upward crossing. With threshold 80, 80 followed by 81 sends; 81
            // followed by 82 does not.
            if (Config.MessageIfAbove && value > Config.AboveThreshold && previousReading <= Config.AboveThreshold)
            {
                OzLogger.Log(M.LogSource, LogLevel.Debug, "Value is above threshold: '" + value.ToString() + "'");
                sendReading(value);
                return true;
            }

            return false;
        }

        protected bool messageOnEveryPoll(double value)
        {
            if (Config.MessageOnEveryPoll)
            {
                sendReading(value);
                return true;
            }

            return false;
        }

        private void sendReading(double value)
        {
            var valueInString = CyneTraStrings.FromDoubleInvariant(value);
            // The outbox is cleared before the new value is queued.
            Msg.Qm.Out.ClearOutbox();
            Out_ToEngine(valueInString);
        }

        public event EventHandler<OzSensorValueChangedArgs> OnValueChanged;

        protected virtual void CallOnValueChanged(object value, bool reportAsMessage)
        {
            double p_value;
            CyneTraStrings.TryToDoubleInvariant(value.ToString(), out p_value);

            // Send event
            OzEventArgsExtension.Raise<OzSensorValueChangedArgs>(OnValueChanged, this, new OzSensorValueChangedArgs(p_value),
                exception => OzLoggerAdvanced.LogException(M.LogSource, exception, "Error occured during SensorValueChanged event"));

            
            // If a subscriber power is present and answers a one-time "read" request with this
            // value, the method returns here and the reading is not sent as a message.
            if (PowerHost.HasPower<OzPowerSubscribers>())
            {
                if (PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.ReturnResponseToOneTimeRequest("read", CyneTraStrings.FromDoubleInvariant(p_value)))
                    return;
            }


            // A message requires both MessagingEnabled and the caller's flag.
            // RequestMeasurement_Resp passes true.
            if (MessagingEnabled && reportAsMessage)
                CallMessageEvent_OnValueChange(value);
        }

       

        public override OzGPC GetTestGPC()
        {
            return new OzGPC_SensorTest(this);
        }


        #region Config and Periodic Measurement

        [DataMember]
        [OzA_Form("Config", TabPage = "General")]
        public new OzConfigOfPollingDevice Config
        {
            // Hides the base property with the polling-config type. The cast relies on
            // CreateDefaultConfig having created an OzConfigOfPollingDevice.
            get { return (OzConfigOfPollingDevice) base.Config; }
            set { base.Config = value; }
        }

        

        protected override void CreateDefaultConfig()
        {
            Config = new OzConfigOfPollingDevice();
        }

        protected override void ConfigUpdated(OzConf_C conf)
        {
            // Stopping first means a restart never leaves two schedules, and a new interval or
            // enable flag takes effect at once.
            StopMeasurement();
            StartMeasurement();
        }

        protected override void BeforeCallOnConnected()
        {
            StartMeasurement();
            base.BeforeCallOnConnected();
        }

        protected override void BeforeCallOnDisconnected()
        {
            StopMeasurement();
            base.BeforeCallOnDisconnected();
        }

        /// <summary>
        /// Unknown keys and values that do not parse are ignored. Each key that matches turns its
        /// rule on as well as setting its number. The config changes in place and is then passed to
        /// OzConnectionManager.UpdateItem.
        /// </summary>
        protected virtual void Configure(Dictionary<string, string> tags)
        {
            bool configUpdated = false;

            foreach (var tag in tags)
            {
                double val;
                if (CyneTraStrings.TryToDoubleInvariant(tag.Value, out val))
                {
                    switch (tag.Key)
                    {
                        case TAG_ReportPeriodic:
                            Config.EnablePolling    = true;
                            // Value is in seconds. A value of 0 is accepted here, but
                            // StartMeasurement then refuses to schedule.
                            Config.PollingInterval  = TimeSpan.FromSeconds(val);
                            configUpdated           = true;
                            break;
                        case TAG_ReportChange:
                            Config.MessageIfSignificantChange       = true;
                            Config.SignificantChangeThreshold       = val;
                            configUpdated                           = true;
                            break;
                        case TAG_ReportAbove:
                            Config.MessageIfAbove   = true;
                            Config.AboveThreshold   = val;            
                            configUpdated           = true;
                            break;
                        case TAG_ReportBelow:
                            Config.MessageIfBelow   = true;
                            Config.BelowThreshold   = val;
                            configUpdated           = true;
                            break;                        
                    }
                }
            }

            if (configUpdated)
                OzConnectionManager.Instance.UpdateItem(this);
        }

        /// <summary>
        /// Handle of the scheduled timer entry. It is null while no timer is scheduled, and
        /// StopMeasurement checks this.
        /// </summary>
        OzHeartBeatEntry periodicMeasurement;

        public void StartMeasurement()
        {
            if (!Config.EnablePolling)
                return;

            // A zero or negative interval is logged and no timer is scheduled.
            if (Config.PollingInterval.TotalSeconds <= 0)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Invalid configuration. The period must be greater then 0.");
                return;
            }

            OzLogger.Log(M.LogSource, LogLevel.Debug, "Periodic measurement timer started with " + Config.PollingInterval.ToString() + " seconds interval.");
            periodicMeasurement = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzDeviceSerialPolling/StartMeasurement", Measure, Config.PollingInterval, false);
        }

        public void StopMeasurement()
        {
            if (periodicMeasurement == null)
                return;

            OzLogger.Log(M.LogSource, LogLevel.Debug, "Periodic measurement timer stopped.");
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(periodicMeasurement);
            // Clearing the handle makes a second stop do nothing.
            periodicMeasurement = null;
        }

        void Measure()
        {
            OzLogger.Log(M.LogSource, LogLevel.Debug, "Periodic measurement requested by timer");
            RequestMeasurement();
        }

        #endregion

        #region Generic implementations

        [OzA_CommandName("getvalue command")]
        [OzA_CommandInfo("Reads the value of the sensor.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=getvalue&id=knRJ67&t=3")]
        [OzA_DeviceParameter_C("getvalue", "Requests the sensor to read a value.")]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_T]
        public virtual void RequestMeasurement()
        {
            // Builds a line-protocol PDU with command "getvalue" and queues it. The answer arrives
            // later in RequestMeasurement_Resp.
            OzPDULineProtocol pdu = new OzPDULineProtocol();
            pdu.Command = "getvalue";

            AppendToCommandQ(pdu);
        }

        [OzA_CommandName("Response to getvalue command")]
        [OzA_CommandInfo("Response to the getValue command. It contains the value read by the sensor.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=getvalue_resp&value=62&id=knRJ67&t=5")]
        [OzA_DeviceParameter_C("getvalue_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "value", Type = "Byte", Value = "0-1023", Functionality = "The value read by the sensor.")]        
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_T]
        protected virtual void RequestMeasurement_Resp(OzPDULineProtocol pdu)
        {
            // A reply without "value", or with a value that does not parse, is dropped without
            // logging.
            if (!pdu.Parameters.ContainsKey("value")) return;

            double value = 0;
            if (CyneTraStrings.TryToDoubleInvariant(pdu.Parameters["value"], out value))
            {
                CallOnValueChanged(value, reportAsMessage:true);
                DetectionLogCache.Add(new OzDetectionLog("value: " + value.ToString()));
            }
        }

        #endregion

        public OzDeviceSerialPolling()
        {
            
        }
    }
}
