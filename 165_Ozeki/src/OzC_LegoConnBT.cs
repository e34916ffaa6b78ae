using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// A Lego Bluetooth serial port based Connection. You can connect to Lego bricks
    /// over Bluetooth serial ports using this type of connection.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzC_LegoConnBT")]
    [OzA_NiceTypeName("Lego Bluetooth", ShortName = "Lego Bluetooth")]
    [OzA_Description("The Lego EV3 Bluetooth connection allows you to communicate with the EV3 brick over an Bluetooth link.")]
    [OzA_Icon("EV3_Connection_TypeIcon.svg", Mini16x16 = "EV3_Connection.svg")]
    [OzA_FormHeader(DescriptionLabel = "Setup your Lego EV3 connection using an Bluetooth link.")]
    public class OzC_LegoConnBT : OzC_LegoConn
    {
        /// <summary>
        /// The connection mode this connection implements.
        /// </summary>
        public override OzConnectionMode ConnectionMode
        {
            // Identifies this connection type as Bluetooth serial, as opposed to other Lego
            // connection modes.
            get { return OzConnectionMode.Bluetooth; }
        }

        /// <summary>
        /// Keeps the base defaults and changes only the startup behaviour.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            base.CreateDefaultConfig();
            // A Bluetooth link can be absent or slow to pair, so it is not opened automatically.
            this.ConfigOfCLegoConn.ConnectOnStartup = false;
        }
    }
}
