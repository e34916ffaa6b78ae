/*
 * Connects to Modbus devices over a serial port as a client. PerformConnect first finds the
 * configured port by name in the port manager. It then removes any earlier protocol layer and
 * event wiring from that port, builds a new Modbus serial protocol stack from the configuration,
 * layers it above the port and connects. Port events are passed on as connected or disconnected,
 * and the GUI connection properties are refreshed. After initialisation, registering a serial port
 * with the configured name starts Connect, and disposal removes that subscription.
 */
using System.Linq;

namespace Ozeki
{
    [OzA_NiceTypeName("RS485", ShortName = "RS485")]
    [OzA_FormHeader(DescriptionLabel = "Setup your Modbus serial connection. You can use RS485, RS232 or other serial links through USB sticks. Setup the USB stick's port.")]
    [System.Runtime.Serialization.DataContract(Name = "OzCModbusConnSerial", Namespace = "Ozeki")]
    [OzA_Icon("RS485_serial.svg")]
    [OzA_Description("The Modbus RS485 serial connection allows you to manage multiple devices on an RS485 serial line. To use an RS485 line, you need to <a href='https://converters.example/p_5886-usb-to-rs485-converters.html' target='_bank'>connect a Modbus to RS485 USB stick</a> to your computer. Once the USB stick is connected, Ozeki can communicate with the Modbus network.")]
    public class OzC_ModbusConn_Serial : OzC_ModbusConn
    {

        /// <summary>
        /// The port found on the last connect; it stays set between connects so cleanupPort can
        /// unwire and tear down the stack placed on it earlier.
        /// </summary>
        private OzP Port;

        [OzA_Details_ControlTable("Port", Section = "Connection")]
        public override string PortName
        {
            get => ConfigOfCModbusConnSerial.ProtocolStackConfig.SerialConfig.Name;
        }

        public override OzConnectionMode ConnectionMode
        {
            get => OzConnectionMode.Client;
        }

        [OzA_Form("Config", TabPage = "General")]
        public new OzConfigOfCModbusConnSerial ConfigOfCModbusConnSerial
        {
            get => (OzConfigOfCModbusConnSerial)base.Config;
            set => base.Config = value;
        }

        protected override void CreateDefaultConfig()
        {
            this.Config = new OzConfigOfCModbusConnSerial();
        }

        /// <summary>
        /// Order matters: cleanup runs before a new protocol is created, because configurePort adds
        /// a layer above the port and attaches handlers, which would be doubled on a port still
        /// carrying the old ones.
        /// </summary>
        protected override void PerformConnect()
        {
            identifyPort();
            // Without a matching port the connection reports itself disconnected instead of trying
            // to connect.
            if (Port == null)
            {
                CallOnDisconnected();
                return;
            }

            cleanupPort();
            createProtocol();
            configurePort();

            Port.Connect();
        }

        private void identifyPort()
        {
            string portName = ConfigOfCModbusConnSerial.ProtocolStackConfig.SerialConfig.Name;

            // Picks the first registered port whose name equals the configured serial port name
            // exactly.
            OzP networkPort = OzPortManager.Instance.Select().Where(x => x.Name == portName).First();
            if (networkPort == null)
            {
                Disconnect("Could not find port " + portName);
                return;
            }

            Port = networkPort;
        }

        private void cleanupPort()
        {
            if (Port == null)
                return;

            if (Port.ConnectionState != OzConnectionState.Disconnected)
            {
                Port.Disconnect();
            }

            Port.OnConnected -= Port_OnConnected;
            Port.OnDisconnected -= Port_OnDisconnected;

            // The old protocol is detached from the port before it is disconnected and disposed,
            // leaving the port free to take the new stack.
            if (Port.LayerAbove != null)
            {
                OzP oldProtocol = Port.LayerAbove;

                Port.RemoveAboveLayer();
                oldProtocol.Disconnect();
                oldProtocol.Dispose();
            }
        }

        private void createProtocol()
        {
            // The stack configuration takes this connection's name before the stack is built from
            // it.
            ConfigOfCModbusConnSerial.ProtocolStackConfig.Name = Name;
            Protocol = new OzProtocolStack_ModbusSerial(ConfigOfCModbusConnSerial.ProtocolStackConfig);
            Protocol.LogSource = LogSource;
        }

        private void configurePort()
        {
            Port.M.LogSource = LogSource;

            // RTU frames are binary, so the log shows hex only; ASCII mode also logs the plain
            // text.
            if (ConfigOfCModbusConnSerial.ProtocolStackConfig.TransitionMode == OzModbusTransitionMode.RTU)
            {
                Port.LogFormatter = new OzLogFormatter_HexBytes();
            }
            else
            {
                Port.LogFormatter = new OzLogFormatter_HexBytesAndPlainText();
            }

            // Serial settings are applied to the port before the protocol is layered above it and
            // before the port connects.
            Port.Config = (OzConf_P)ConfigOfCModbusConnSerial.ProtocolStackConfig.SerialConfig;
            OzLogger.Log(LogSource, LogLevel.DEBUG, "Connecting to RS485 line using: " + ConfigOfCModbusConnSerial.ProtocolStackConfig.SerialConfig.ToString());

            Port.AddLayerAbove(Protocol);

            // Handlers are attached last; cleanupPort removes them on the next connect, so each
            // port event is handled once.
            Port.OnConnected += Port_OnConnected;
            Port.OnDisconnected += Port_OnDisconnected;

        }

        private void Port_OnDisconnected(object sender, OzConnEventArgs e)
        {
            CallOnDisconnected();
        }

        private void Port_OnConnected(object sender, OzConnEventArgs e)
        {
            CallOnConnected();
            updateGUI_ConnectionState();
        }

        /// <summary>
        /// With no port found yet there is nothing to disconnect; without a protocol the port is
        /// disconnected but no layer is removed.
        /// </summary>
        protected override void PerformDisconnect()
        {
            if (Port == null)
                return;

            Port.Disconnect();
            if (Protocol == null)
                return;
            //Important to remove the protocol stack
            //because Port may then continue to reside in PortManager
            //and another connection to the same port may try to
            //connect and throw an already has above layer error.
            Port.RemoveAboveLayer();
            Protocol.Disconnect();
            updateGUI_ConnectionState();
        }

        /// <summary>
        /// Raises change notifications for ConnectionState and Connected so bound views refresh.
        /// </summary>
        private void updateGUI_ConnectionState()
        {
            CallOnPropertyChanged(nameof(ConnectionState));
            CallOnPropertyChanged("Connected");
        }

        /// <summary>
        /// Subscribes to serial-port registration; the override is sealed, so derived connection
        /// types cannot replace it.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            OzPortManager.Instance.OnSerialPortRegistered += Instance_OnSerialPortRegistered;
        }

        /// <summary>
        /// Ports registered under any other name are ignored; a matching one reconnects this
        /// connection.
        /// </summary>
        private void Instance_OnSerialPortRegistered(object sender, OzSerialPortPresenceArgs e)
        {
            if (e.PortName != ConfigOfCModbusConnSerial.ProtocolStackConfig.SerialConfig.Name)
                return;

            Connect();
        }

        /// <summary>
        /// Removes the handler from the port manager singleton, which would otherwise keep this
        /// connection reachable and keep calling Connect after disposal.
        /// </summary>
        protected override void SafeDispose()
        {
            OzPortManager.Instance.OnSerialPortRegistered -= Instance_OnSerialPortRegistered;
            base.SafeDispose();
        }
    }
}
