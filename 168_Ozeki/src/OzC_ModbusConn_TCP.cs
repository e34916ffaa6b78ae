/*
 * Runs a Modbus connection over TCP/IP. Each connect builds a fresh Modbus TCP protocol stack from
 * the stored configuration, hooks the stack's connected and disconnected events, and relays them
 * as this connection's own events. CreateDefaultConfig creates the configuration object and
 * ConfigOfCModbusConnTCP reads it; both the stack setup and PortName depend on it. Disconnecting
 * keeps the stack object, and the next connect tears it down first and replaces it.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Use this connection to connect Ozeki to a Modbus device on a network.
    /// </summary>
    [OzA_NiceTypeName("Modbus TCP", ShortName = "Modbus TCP")]
    [OzA_Icon("serial_tcp.svg")]
    [OzA_FormHeader(DescriptionLabel = "Setup your Modbus TCP/IP gateway. Your Modubus TCP/IP gateway is a remote server. Ozeki can connect to it through your local network or the Internet.")]
    [OzA_Description("This connection allows you to manage Modbus devices through a TCP/IP network link. On the modubus network you need to <a href='https://gateway-guide.example/modbus-rtu-tcp-gateway.html' target='_bank'>setup a Modubus TCP/IP gateway</a>. This gateway will function as a remote server. Ozeki can connect to it through TCP/IP.")]
    [DataContract(Name = "OzC_ModbusConnTCP", Namespace = "Ozeki")]
    public class OzC_ModbusConn_TCP : OzC_ModbusConn
    {
        protected override void PerformConnect()
        {
            // Unhooks and drops any stack left from an earlier connect, so two stacks never both
            // report into this connection.
            cleanupPrevProtocolInstance();

            // The stack's config name names the folder of this connection's devices, as on RS485.
            ConfigOfCModbusConnTCP.ProtocolStackConfig.Name = Name;
            Protocol = new OzProtocolStackModbusTCP(ConfigOfCModbusConnTCP.ProtocolStackConfig);
            Protocol.Name = this.Name;
            Protocol.LogSource = this.LogSource;
            // The handlers are attached before Connect(), so a connected event raised during that
            // call is not missed.
            Protocol.OnConnected += Port_OnConnected;
            Protocol.OnDisconnected += Port_OnDisconnected;
            Protocol.Connect();
        }

        private void cleanupPrevProtocolInstance()
        {
            if(Protocol == null)
            {
                return;
            }
            // Disconnecting before the handlers are removed lets a disconnect event raised by
            // Disconnect() still reach this connection.
            Protocol.Disconnect();
            Protocol.OnConnected -= Port_OnConnected;
            Protocol.OnDisconnected -= Port_OnDisconnected;
            Protocol = null;
        }

        protected override void PerformDisconnect()
        {
            // This only disconnects; Protocol stays set until the next PerformConnect replaces it.
            Protocol.Disconnect();
        }

        void Port_OnDisconnected(object sender, OzConnEventArgs e)
        {
            CallOnDisconnected();
        }

        void Port_OnConnected(object sender, OzConnEventArgs e)
        {
            CallOnConnected();
        }

        /// <summary>
        /// Provides a standardized port name.
        /// Each managed connection should implement this property.
        /// </summary>
        [OzA_Details_ControlTable("Port", Section = "Connection")]
        public override string PortName
        {
            get
            {
                OzConf_P_ModbusTCP config = this.ConfigOfCModbusConnTCP.ProtocolStackConfig.TCPClientConfig;
                if(config == null)
                {
                    return "";
                }

                if (string.IsNullOrEmpty(config.RemoteHost))
                {
                    return "Unconfigured";
                }

                return "tcp://" + (config.RemoteHost + ":" + config.RemotePort.ToString());
            }
        }

        public override OzConnectionMode ConnectionMode
        {
            get
            {
                return OzConnectionMode.OnRequest;
            }
        }

        /// <summary>
        /// This form is shown in the "General" tab of the GUI.
        /// </summary>
        [OzA_Form("Config", TabPage = "General")]
        public OzConfigOfCModbusConnTCP ConfigOfCModbusConnTCP
        {
            get
            {
                // The as cast yields null when Config holds another type.
                return Config as OzConfigOfCModbusConnTCP;
            }
            set
            {
                Config = value;
            }
        }

        protected override void CreateDefaultConfig()
        {
            Config = new OzConfigOfCModbusConnTCP();
        }
    }
}
