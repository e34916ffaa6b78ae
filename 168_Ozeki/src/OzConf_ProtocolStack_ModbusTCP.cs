using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Protocol configuration class to store the configuration of a ModubusTCP protocol.
    /// A protocol stack requires an OzConf_Protocol_*.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzConf_ProtocolStack_ModbusTCP", Namespace = "Ozeki")]
    public class OzConf_ProtocolStack_ModbusTCP : OzConf_P
    {
        /// <summary>
        /// The TCP client configuration used to reach the Modbus device.
        /// </summary>
        [DataMember]
        [OzA_Form("TCP Client",
        Description = "Please specify the TCP/IP connection to the ModBus device.", TabPage = "General")]
        public OzConf_P_ModbusTCP TCPClientConfig { get; set; }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            // Only new configs get defaults: the "tcp" protocol, port 502 and communication
            // logging. Loaded configs keep their stored values.
            if (createAction == OzCreateAction.Created)
            {
                this.TCPClientConfig = new OzConf_P_ModbusTCP();
                TCPClientConfig.Protocol = "tcp";
                TCPClientConfig.RemotePort = 502;

                TCPClientConfig.CanLogCommunication = true;
            }

            base.InitLoadedOrCreated(createAction);
        }
    }
}
