/*
 * Represents one Modbus slave listed by the device manager of a Modbus connection, identified only
 * by its numeric address. Connecting and disconnecting perform no I/O: they log the address and
 * raise the matching event at once. Incoming PDUs enter through HandleDataReceived, which passes
 * their raw bytes to the overridable OnDataReceived, and the base version accepts everything. The
 * port shown in the GUI comes from the device manager assigned through DeviceManager, and the
 * address comes from the configuration.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Device known to Ozeki as OzCModbusDev to represent the behavior of the standard modbus device.
    /// Once it initialized, it represents a Modbus device.
    /// This device can be used to monitor and control modbus devices.
    /// </summary>
    [OzA_NiceTypeName("Modbus device", ShortName = "Device")]
    [OzA_Icon("ModbusSlave_TypeIcon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Setup your Modbus device.")]
    [DataContract(Name = "OzCModbusDev", Namespace = "Ozeki")]
    public class OzC_ModbusDev : OzC_DeviceChat, IOzManagedDevice, IOzHumanMessaging_Send, IOzChat, IOzMH_SubscriptionHandler, IOzMH
    {
        /// <summary>
        /// Set from outside through DeviceManager; while it is null, PortName reports "Not
        /// connected".
        /// </summary>
        private OzDeviceManager _deviceManager;

        public override string CreateName(System.Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }

        public OzDeviceManager DeviceManager
        {
            get
            {
                return _deviceManager;
            }
            set
            {
                _deviceManager = value;
            }
        }

        public bool HandleDataReceived(OzPDU d)
        {
            // Forwards only the payload bytes; the result is whatever OnDataReceived returns.
            return this.OnDataReceived(d.Bytes);
        }

        /// <summary>
        /// Subclasses override this to decode device data; the base accepts every frame by
        /// returning true.
        /// </summary>
        protected virtual bool OnDataReceived(byte[] bytes)
        {
            return true;
        }

        /// <summary>
        /// Provides a standardized port name.
        /// Each managed connection should implement this property.
        /// </summary>
        [OzA_Details_ControlTable("Port", Section = "Connection")]
        public string PortName
        {
            get
            {
                if (DeviceManager == null)
                {
                    return "Not connected";
                }

                return DeviceManager.PortName;
            }
        }

        [OzA_Details_ControlTable("Protocol", Section = "Connection")]
        public string Protocol
        {
            get
            {
                return "Modbus";
            }
        }

        [OzA_Details_ControlTable("Address", Section = "Connection", Order = -2)]
        public string Address
        {
            get
            {
                return ConfigOfCModbusDev.IntAddress.ToString();
            }
            set
            {
                // Parsed with int.Parse, so non-numeric text throws a FormatException; this setter
                // makes no range check of its own.
                ConfigOfCModbusDev.IntAddress = int.Parse(value);
            }
        }

        public override OzConnectionMode ConnectionMode
        {
            get
            {
                return OzConnectionMode.Automatic;
            }
        }

        /// <summary>
        /// This form is shown in the "General" tab of the GUI.
        /// </summary>
        [OzA_Form("Config", TabPage = "General")]
        public OzConf_CModbusDev ConfigOfCModbusDev
        {
            get
            {
                // A direct cast, so a Config of another type throws InvalidCastException instead
                // of returning null.
                return (OzConf_CModbusDev)Config;
            }
            set
            {
                Config = value;
            }
        }

        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_CModbusDev();
        }

        public override bool IsSubmitReportRequested()
        {
            return false;
        }

        protected override bool IsLogToFile()
        {
            return true;
        }

        protected override OzConnectionState InitConnectionState()
        {
            // Devices start out disconnected until PerformConnect runs.
            return OzConnectionState.Disconnected;
        }

        protected override void PerformConnect()
        {
            // Only logs and reports connected; nothing is sent to the device.
            OzLogger.Log(this.LogSource, LogLevel.Info, "This devices is registered on the modbus line with address " + ConfigOfCModbusDev.IntAddress);
            CallOnConnected();
        }

        protected override void PerformDisconnect()
        {
            CallOnDisconnected();
        }

        protected override void CreatePowers2()
        {
            // Adds the event log, subscriber, chat and uninstall powers, then removes the
            // encryption messaging power from the power host.
            this.CreatePower(typeof(OzPowerEventLog));
            this.CreatePower(typeof(OzPowerSubscribers));
            this.CreatePower(typeof(OzPowerChat_Window));
            this.CreatePower(typeof(OzPowerChat_ConversationHost));
            this.CreatePower(typeof(OzPowerChat_ForwardOutToNetwork_FriendsAsSubscribers));

            this.CreatePower(typeof(OzPowerUninstall));

            PowerHost.DeletePower(typeof(OzPowerMessaging_Encryption));
        }

        /// <summary>
        /// Returns the tab pages of the device.
        /// </summary>
        public override System.Collections.Generic.List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            // Adds no tabs of its own and returns the base list unchanged.
            return base.GetTabs(r);
        }
    }
}
