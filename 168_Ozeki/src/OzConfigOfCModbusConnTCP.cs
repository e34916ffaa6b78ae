using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Converter managed connection (OzC) configuration class to store the configuration of an OzC_Modbus instance using the Modbus TCP protocol.
    /// An OzC requires an OzConf.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzConfigOfCModbusConnTCP", Namespace = "Ozeki")]
    public class OzConfigOfCModbusConnTCP : OzConf_CModbusConn
    {
        /// <summary>
        /// In addition to most the other managed items, managed connections can provide a parameter list description.
        /// Ozeki integrates the description into the GUI on various places.
        /// </summary>
        [OzA_List("Description")]
        public override string Description
        {
            // Reads ProtocolStackConfig.TCPClientConfig directly, so it relies on
            // InitLoadedOrCreated2 having filled ProtocolStackConfig.
            get
            {
                return ProtocolStackConfig.TCPClientConfig.ToString();
            }
        }

        /// <summary>
        /// This form will be part of the form of OzC_ModbusConn_TCP.
        /// </summary>
        [DataMember]
        [OzA_Form(TabPage = "General")]
        public OzConf_ProtocolStack_ModbusTCP ProtocolStackConfig
        { get; set; }

        /// <summary>
        /// This method is called automatically by the OzC_ModbusConn.
        /// (Method with the same name is called for all managed items.)
        /// </summary>
        protected sealed override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            // A stored config with no stack settings gets a default one, so Description and
            // PerformConnect never see a null ProtocolStackConfig. On Created, any value set
            // earlier is replaced.
            if (createAction == OzCreateAction.Created || ProtocolStackConfig == null)
            {
                ProtocolStackConfig = new OzConf_ProtocolStack_ModbusTCP();
            }
        }
    }
}
