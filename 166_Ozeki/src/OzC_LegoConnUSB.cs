/*
 * Defines the client-mode Lego connection that reaches an EV3 brick over USB. It keeps its USB
 * port settings inside the Lego connection config and builds an OzP_LegoUSB port from them.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Lego USB", ShortName = "Lego USB")]
    [OzA_Icon("EV3_Connection_TypeIcon.svg", Mini16x16 = "EV3_Connection.svg")]
    [OzA_FormHeader(DescriptionLabel = "Setup your Lego EV3 connection using an USB data cable.")]
    [DataContract(Name = "OzC_LegoConnUSB", Namespace = "Ozeki")]
    [OzA_Description("The Lego EV3 USB connection allows you to communicate with the EV3 brick over an USB data cable.")]
    public class OzC_LegoConnUSB : OzC_LegoConn
    {
        public new OzConf_C_LegoConn ConfigOfLegoConn { get { return (OzConf_C_LegoConn)Config; } }

        /// <summary>
        /// Casts the config's SerialConfig, which CreateDefaultConfig sets to an OzConf_P_LegoUSB;
        /// any other type there would make this cast throw.
        /// </summary>
        public OzConf_P_LegoUSB ConfigOfLegoConnUSB { get { return (OzConf_P_LegoUSB)ConfigOfLegoConn.SerialConfig; } }

        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_C_LegoConn();
            ConfigOfCLegoConn.SerialConfig = new OzConf_P_LegoUSB();
            ConfigOfCLegoConn.ConnectOnStartup = false;
        }

        public override OzConnectionMode ConnectionMode { get { return OzConnectionMode.Client; } }

        protected override OzP identifyPort()
        {
            OzConf_P configLegoUSB = ConfigOfCLegoConn.SerialConfig;
            // Communication logging is switched on for the port config before the port is built,
            // with bytes logged as hex and plain text.
            configLegoUSB.CanLogCommunication = true;
            OzP_LegoUSB port = new OzP_LegoUSB(configLegoUSB)
            {
                LogFormatter = new OzLogFormatter_HexBytesAndPlainText(),
                LogSource = LogSource
            };
            return port;
        }
    }
}
