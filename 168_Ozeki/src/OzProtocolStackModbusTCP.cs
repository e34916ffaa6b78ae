namespace Ozeki
{
    /// <summary>
    /// This class can be used to implement modbus TCP protocol stacks.
    /// </summary>
    public class OzProtocolStackModbusTCP : OzProtocolStack_Modbus
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OzProtocolStackModbusTCP()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OzProtocolStackModbusTCP(OzConf_P conf) : base(conf)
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
            if (!(base.Config is OzConf_ProtocolStack_ModbusTCP)) return;
            // The protocol is forced to "tcp" on every init, whatever value was stored.
            Config.TCPClientConfig.Protocol = "tcp";
            // The TCP client goes in at the bottom, Modbus TCP framing above it and the device
            // manager on top. The hex formatter logs raw bytes as hex.
            OzP_TCPClient clientOzP = new OzP_TCPClient(Config.TCPClientConfig);
            Push(clientOzP);
            clientOzP.LogFormatter = new OzLogFormatter_HexBytes();

            // Uses the same TCPClientConfig as the client, because that object also holds the RTU
            // pacing settings read before each send.
            OzP_ModbusTCP modbusTCPOzP = new OzP_ModbusTCP(Config.TCPClientConfig);
            Push(modbusTCPOzP);

            OzProtocolWithQ_DeviceManager deviceManager = new OzProtocolWithQ_DeviceManager(Config);
            Push(deviceManager);
            this.DeviceManager = deviceManager.DeviceManager;
        }

        /// <summary>
        /// The configuration of the protocol stack.
        /// </summary>
        [OzA_Form("Config", TabPage = "General")]
        public new OzConf_ProtocolStack_ModbusTCP Config
        {
            get
            {
                return (OzConf_ProtocolStack_ModbusTCP)base.Config;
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
            return "Modbus TCP protocol";
        }
    }
}
