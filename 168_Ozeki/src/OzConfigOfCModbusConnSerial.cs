/*
 * Configuration of a serial Modbus connection that holds the protocol stack settings and lists the
 * serial port name as its description.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{

    [System.Serializable]
    [DataContract(Name = "OzConfigOfCModbusConnSerial", Namespace = "Ozeki")]
    public class OzConfigOfCModbusConnSerial : OzConf_CModbusConn
    {

        [OzA_List("Description")]
        public override string Description
        {
            get => ProtocolStackConfig.SerialConfig.Name;
        }

        [DataMember]
        [OzA_Form(TabPage = "General")]
        public OzConf_ProtocolStack_ModbusSerial ProtocolStackConfig
        {
            get; set;
        }

        protected sealed override void InitLoadedOrCreated2(OzCreateAction createAction)
        {

            // A new configuration always gets fresh stack settings; a loaded one gets them only
            // when the stored value is missing, so saved settings survive.
            if (createAction == OzCreateAction.Created || ProtocolStackConfig == null)
            {
                ProtocolStackConfig = new OzConf_ProtocolStack_ModbusSerial();
            }

            // Serial defaults are 9600 baud, logging on and no handshake. They follow the same
            // created-or-missing rule, so a loaded stack without serial settings still gets a
            // usable port configuration.
            if (createAction == OzCreateAction.Created || ProtocolStackConfig.SerialConfig == null)
            {
                ProtocolStackConfig.SerialConfig = OzConfigOfSerialPortFactory.CreateConfig();
                ProtocolStackConfig.SerialConfig.BaudRate = 9600;
                ProtocolStackConfig.SerialConfig.CanLogCommunication = true;
                ProtocolStackConfig.SerialConfig.HandShake = System.IO.Ports.Handshake.None;
            }
        }
    }
}
