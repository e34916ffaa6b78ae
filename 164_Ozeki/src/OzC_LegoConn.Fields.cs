/*
 * Declares the Lego serial connection, a chat connection that also acts as a file-system provider,
 * and holds the state its partial files share: a lock, the brick name and the serial port.
 */
using System.Runtime.Serialization;
using Ozeki.Libs.Data;

namespace Ozeki
{
    [OzA_Description("The Lego EV3 serial connection allows you to communicate with the EV3 brick on a serial line.")]
    [OzA_NiceTypeName("Lego", ShortName = "Lego")]
    [OzA_Icon("EV3_Connection_TypeIcon.svg", Mini16x16 = "EV3_Connection.svg")]
    [OzA_FormHeader(DescriptionLabel = "Setup your Lego EV3 connection. You can use Bluetooth, data cable or other serial links.")]
    [DataContract(Namespace = "Ozeki", Name = "OzC_LegoConn")]
    public partial class OzC_LegoConn : OzC_Chat, IOzFileSystemProvider
    {
        /// <summary>
        /// Static, so a single lock is shared by every connection instance; it makes each
        /// find-then-add on the device manager one step.
        /// </summary>
        private static readonly object _sync = new object();

        private string _brickName;

        /// <summary>
        /// Assigned by PerformConnect from identifyPort and null when no port of the configured
        /// name was found.
        /// </summary>
        protected OzP Port;
    }
}
