/*
 * Connects to an EV3 brick over a serial port and keeps the device list for it. PerformConnect
 * finds the port by name, removes any stack left on it from an earlier connect, builds a new Lego
 * protocol stack and puts it above the port before opening it. When the port reports connected,
 * the built-in brick devices are added and the brick name is subscribed to. After that, incoming
 * sensor-detect messages add, replace or remove sensor devices for each input port. Find-then-add
 * steps on the device manager run under the shared static lock.
 */
using System;

namespace Ozeki
{
    partial class OzC_LegoConn
    {
        public OzP Protocol { get; set; }

        public OzProtocolStack_LegoSerial ProtocolLego {
            get { return Protocol as OzProtocolStack_LegoSerial; }
        }

        /// <summary>
        /// Null until createProtocol has run, or when Protocol is not the Lego serial stack.
        /// </summary>
        private OzDeviceManager DeviceManager
        {
            get
            {
                var protocolStack = Protocol as OzProtocolStack_LegoSerial;
                if (protocolStack == null) return null;
                return protocolStack.DeviceManager;
            }
        }

        [OzA_Details_ControlTable("Port", Section = "Connection")]
        public string PortName
        {
            get { return ConfigOfCLegoConn.SerialConfig.Name; }
        }

        public override OzConnectionMode ConnectionMode
        {
            get { return OzConnectionMode.Client; }
        }

        [OzA_Form("Config", TabPage = "General")]
        public OzConf_C_LegoConn ConfigOfCLegoConn
        {
            get { return (OzConf_C_LegoConn)Config; }
            set { Config = value; }
        }

        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_C_LegoConn();
        }

        protected override bool IsLogToFile()
        {
            return false;
        }

        protected virtual int MaximumConnectionTimeInSec()
        {
            return 15;
        }

        protected override void PerformConnect()
        {
            // On failure the connection is reported disconnected; for an unknown port name
            // identifyPort has already called Disconnect with the error too.
            Port = identifyPort();
            if (Port == null) {
                CallOnDisconnected(); return;
            }
            
            // Order matters: cleanupPort removes the old stack before createProtocol replaces
            // Protocol, and configurePort needs ProtocolLego to exist so it can add its bottom
            // layer.
            cleanupPort();
            createProtocol();
            configurePort();
            
            // Connect comes last, so the OnConnected and OnDisconnected handlers are already
            // attached when the port reports its state.
            Port.Owner = this;
            Port.Connect();
        }

        protected virtual OzP identifyPort()
        {
            var port_name = ConfigOfCLegoConn.SerialConfig.Name;
            var serialFactory = OzLegoSerialFactory.Instance;
            // The factory instance is null on platforms without a serial implementation, and the
            // connect then ends with no port.
            if (serialFactory == null) { OzLogger.Log(LogSource, LogLevel.Error, "Cannot create port, because it is not implemented on the current platform!"); return null; }
            var port = serialFactory.GetPortByName(port_name);
            if (port == null) {
                var errMsg = "Could not find port " + port_name;
                OzLogger.Log(LogSource, LogLevel.Error, errMsg);
                Disconnect(errMsg);
                return null;
            }
            return port;
        }

        private void cleanupPort()
        {
            if (Port == null) return;
            if (Port.ConnectionState != OzConnectionState.Disconnected) {
                Port.Disconnect();
            }
            // No layer above means no stack was added to this port yet, so there are no layers to
            // remove.
            if (Port.LayerAbove == null) return;
            Port.OnConnected -= Port_OnConnected;
            Port.OnDisconnected -= Port_OnDisconnected;
            // The old layer is read before RemoveAboveLayer, then disconnected and disposed, so
            // the previous connect's stack does not keep running.
            var layerAbove = Port.LayerAbove;
            Port.RemoveAboveLayer();
            layerAbove.Disconnect();
            layerAbove.Dispose();
        }

        private void createProtocol()
        {
            // The stack config takes this connection's name before the stack is built from it.
            ConfigOfCLegoConn.ProtocolStackConfig.Name = Name;
            Protocol = new OzProtocolStack_LegoSerial(ConfigOfCLegoConn.ProtocolStackConfig);
            Protocol.LogSource = LogSource;
            Protocol.Owner = this;
            Protocol.OnDataReceived += Protocol_OnDataReceived;
            // LegoProtocol is found through the new stack's DeviceManager; if that is not the Lego
            // manager, file-system events are not forwarded.
            if (LegoProtocol != null) {
                LegoProtocol.LegoFileSystemWatcher += LegoProtocol_LegoFileSystemWacher;
                LegoProtocol.LegoFileData += LegoProtocol_LegoFileData;
            }
        }

        private void configurePort()
        {
            // Must run after createProtocol, because ProtocolLego is dereferenced below when its
            // bottom layer is added.
            Port.M.LogSource = LogSource;
            Port.LogFormatter = new OzLogFormatter_HexBytes();
            Port.Config = ConfigOfCLegoConn.SerialConfig;
            OzLogger.Log(LogSource, LogLevel.Info, "Connecting to Lego device: " + ConfigOfCLegoConn.SerialConfig.ToString());
            // Puts the Lego stack's bottom layer directly above the serial port, so bytes from the
            // port flow into the Lego protocol.
            Port.AddLayerAbove(ProtocolLego.LayerBottom);
            Port.OnConnected += Port_OnConnected;
            Port.OnDisconnected += Port_OnDisconnected;
        }

        private void Port_OnDisconnected(object sender, OzConnEventArgs e)
        {
            CallOnDisconnected();
        }

        /// <summary>
        /// addDefaultDevices runs before detectBrickName because detectBrickName looks up the brick
        /// device, which addDefaultDevices creates if it is missing.
        /// </summary>
        protected virtual void Port_OnConnected(object sender, OzConnEventArgs e)
        {
            CallOnConnected();
            addDefaultDevices();
            detectBrickName();
            updateGUI_ConnectionState();
        }


        [OzA_Details_ControlTable("Brick", Section = "Connection")]
        public string BrickName
        {
            get { return _brickName; }
            set { _brickName = value; }
        }

        private void detectBrickName()
        {
            // Only the first brick device found is used; with none, BrickName keeps its current
            // value.
            var foundDevices = DeviceManager.FindDevicesByType(typeof(OzC_LegoDev_Brick));
            if (foundDevices.Count == 0) return;
            
            (foundDevices[0] as OzC_LegoDev_Brick).OnBrickNameReceived += Brick_OnBrickNameReceived;
        }

        private void Brick_OnBrickNameReceived(object sender, OzEventArgs<string> e)
        {
            _brickName = e.Item;
        }

        private void addDefaultDevices()
        {
            addDeviceIfNotExists(typeof(OzC_LegoDev_Brick));
            addDeviceIfNotExists(typeof(OzC_LegoDev_Battery));
            addDeviceIfNotExists(typeof(OzC_LegoDev_LED));
            addDeviceIfNotExists(typeof(OzC_LegoDev_LCD));
            addDeviceIfNotExists(typeof(OzC_LegoDev_Speaker));
        }

        private void addDeviceIfNotExists(Type deviceType)
        {
            // Holding the lock makes the check and the add one step, so two callers cannot both
            // add a device of the same type.
            lock(_sync) {
                var foundDevices = DeviceManager.FindDevicesByType(deviceType);
                if (foundDevices.Count > 0) return;
                var device = createDeviceType<OzC_LegoDev>(deviceType);
                if (device == null) return;
                device.Name = getNameForDevice(device, foundDevices.Count + 1);
                DeviceManager.AddConnection(device);
            }
        }

        private void Protocol_OnDataReceived(object sender, OzPDUTransferEventArgs e)
        {
            // Null or empty PDUs are dropped. Messages whose first byte is 152 go to sensor
            // detection, and all others are ignored here.
            OzPDU myMessage = e.PDU as OzPDU;
            if (myMessage == null || myMessage.Bytes == null ||
                myMessage.Bytes.Length == 0) return;

            var message = myMessage.Bytes;
            if (message[0] == 152)
                caseOfSensorDetect(message);
        }

        private void caseOfSensorDetect(byte[] bytes)
        {
            // Five bytes are required, though only bytes 1 to 3 are read. Byte 1 is the input
            // port, byte 2 must equal 2 or the message is dropped, and byte 3 is the device type.
            // For example, {152, 1, 2, 7, 0} gives port value 1 and type value 7.
            if (bytes.Length < 5) return;
            var port = (OzLegoSensorInputPort)bytes[1];
            if (bytes[2] != 2) return;
            var type = (OzLegoDeviceType)bytes[3];
            addSensorTypeOnPort(type, port);
            OzLogger.Log(LogSource, LogLevel.Info, "Port " + port.ToString() + ": " + type.ToString());
        }

        private void addSensorTypeOnPort(OzLegoDeviceType type, OzLegoSensorInputPort port)
        {
            // Port None is ignored. Types without a case, and the three NXT types listed with no
            // action, change nothing.
            if (DeviceManager == null || port == OzLegoSensorInputPort.None) return;
            
            switch(type) {
                case OzLegoDeviceType.NXTColor:
                    addSensorIfNotExists(typeof(OzC_LegoDev_ColorSensor), port);
                    break;
                case OzLegoDeviceType.NXTTouch:
                    addSensorIfNotExists(typeof(OzC_LegoDev_TouchSensor), port);
                    break;
                case OzLegoDeviceType.NXTUltrasonic:
                case OzLegoDeviceType.EV3Ultrasonic:
                    addSensorIfNotExists(typeof(OzC_LegoDev_UltrasonicSensor), port);
                    break;
                case OzLegoDeviceType.EV3Gyroscope:
                    addSensorIfNotExists(typeof(OzC_LegoDev_GyroSensor), port);
                    break;
                case OzLegoDeviceType.EV3InfraRed:
                    addSensorIfNotExists(typeof(OzC_LegoDev_InfraRedSensor), port);
                    break;
                case OzLegoDeviceType.NXTLight:
                case OzLegoDeviceType.NXTSound:
                case OzLegoDeviceType.NXTTemperatureSensor:
                    break;
                // Motors are added once per connection whatever port reports them, because
                // addDeviceIfNotExists checks only the type.
                case OzLegoDeviceType.EV3LargeMotor:
                case OzLegoDeviceType.EV3MediumMotor:
                    addDeviceIfNotExists(typeof(OzC_LegoDev_Motor));
                    break;
                case OzLegoDeviceType.EV3Color:
                    addSensorIfNotExists(typeof(OzC_LegoDev_ColorSensor), port);
                    break;
                case OzLegoDeviceType.EV3Touch:
                    addSensorIfNotExists(typeof(OzC_LegoDev_TouchSensor), port);
                    break;
                // An Empty report removes whatever sensor is registered on that port.
                case OzLegoDeviceType.Empty:
                    removeSensorOnPort(port);
                    break;
            }
        }

        private void addSensorIfNotExists(Type sensorType, OzLegoSensorInputPort port)
        {
            lock(_sync) {
                // Each port holds at most one sensor. A sensor of the reported type is kept, and
                // one of another type is removed and replaced; for example, a touch sensor on a
                // port that then reports a color type gives way to a color sensor.
                OzC existing = DeviceManager.FindDevice(x =>
                    x is OzC_LegoSensor && ((OzC_LegoSensor)x).ConfigOfCLegoSensor.Port == port);

                if (existing != null) {
                    if (existing.GetType() == sensorType) { return; }
                    removeSensorOnPort(port);
                }

                var device = createDeviceType<OzC_LegoSensor>(sensorType);
                if (device == null) { return; }

                var foundDevices = DeviceManager.FindDevicesByType(sensorType);
                device.Name = getNameForDevice(device, foundDevices.Count + 1);
                // The port must be set before AddConnection so later lookups by port find this
                // sensor.
                device.ConfigOfCLegoSensor.Port = port;

                DeviceManager.AddConnection(device);
            }
        }

        private void removeSensorOnPort(OzLegoSensorInputPort port)
        {
            DeviceManager.RemoveConnection(x =>
                x is OzC_LegoSensor && ((OzC_LegoSensor)x).ConfigOfCLegoSensor.Port == port);
        }

        private string getNameForDevice(OzC_LegoDev device, int count)
        {
            // The name is the type's NiceTypeName with spaces replaced by underscores, then passed
            // to the name maker with the connection manager, which produces the final name.
            var name = OzA_NiceTypeName.Get(device.GetType()).Name.Replace(" ", "_");
            return OzManagedItem_NameMaker.CreateNameForItemManager(name, OzConnectionManager.Instance);
        }

        /// <summary>
        /// Returns default, which is null for these class types, after logging when construction
        /// throws. The cast to T is inside the try too, so a type that is not a T is also logged
        /// and yields null.
        /// </summary>
        private T createDeviceType<T>(Type type)
        {
            try {
                return (T)Activator.CreateInstance(type);
            } catch(Exception ex) {
                OzLoggerAdvanced.LogException(LogSource, ex, "An error occured ");
            }
            return default(T);
        }
    }
}
