namespace Ozeki
{
    /// <summary>
    /// This class can be used to implement Modbus protocol stack.
    /// It makes it possible to use Modbus RTU or ASCII protocol over a serial line.
    /// </summary>
    public class OzProtocolStack_ModbusSerial : OzProtocolStack_Modbus
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OzProtocolStack_ModbusSerial()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OzProtocolStack_ModbusSerial(OzConf_P conf) : base(conf)
        {
        }

        /// <summary>
        /// Default implemenetation for handling OzManagedItem.Init() invocations.
        /// It is called by the framework at the approrpiate time.
        /// </summary>
        protected override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            // The managed item's constructor runs this before the stack's configuration is given; the
            // stack is built on the second run, with it.
            if (!(base.Config is OzConf_ProtocolStack_ModbusSerial)) return;
            // Layers are pushed bottom-up, so the framing layer goes in first and the device
            // manager on top receives decoded PDUs. RTU takes its own config for request pacing;
            // ASCII takes none.
            if(Config.TransitionMode == OzModbusTransitionMode.RTU)
            {
                Push(new OzP_ModbusRTU(Config.ModbusRTUConfig));
            }
            else
            {
                Push(new OzP_ModbusASCII());
            }

            // The device manager must be the last layer pushed. Exposing it through DeviceManager
            // lets the device list page reach the devices.
            OzProtocolWithQ_DeviceManager deviceManager = new OzProtocolWithQ_DeviceManager(Config);
            Push(deviceManager);
            this.DeviceManager = deviceManager.DeviceManager;
        }

        /// <summary>
        /// The configuration of the protocol stack.
        /// </summary>
        [OzA_Form("Config", TabPage = "General")]
        public new OzConf_ProtocolStack_ModbusSerial Config
        {
            get
            {
                return (OzConf_ProtocolStack_ModbusSerial)base.Config;
            }

            set
            {
                base.Config = value;
            }
        }

        /// <summary>
        /// Returns the name of the protocol stack.
        /// </summary>
        public override string ToString()
        {
            return "Modbus serial protocol";
        }
    }
}
