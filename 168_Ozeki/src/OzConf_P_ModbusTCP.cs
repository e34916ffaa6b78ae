using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Protocol configuration of a Modbus TCP client.
    /// It also holds the Modbus RTU settings used to pace the requests.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzConf_P_ModbusTCP", Namespace = "Ozeki")]
    public class OzConf_P_ModbusTCP : OzConf_P_TCPClient
    {
        /// <summary>
        /// Pacing settings read by OzP_ModbusTCP before each send.
        /// </summary>
        [DataMember]
        public OzConf_P_ModbusRTU ConfigOfModbusRTU { get; set; }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
            // A stored config without RTU settings gets defaults, so the pacing code can
            // dereference them.
            if (createAction == OzCreateAction.Created || ConfigOfModbusRTU == null)
            {
                ConfigOfModbusRTU = new OzConf_P_ModbusRTU();
            }

            this.NiceName = "Modbus TCP client";
        }
    }
}
