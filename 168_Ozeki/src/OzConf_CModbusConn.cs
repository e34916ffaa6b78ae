/*
 * Base configuration for Modbus connections; its list description shows the configured name, which
 * the serial subclass replaces with the port name.
 */
using System.Runtime.Serialization;

namespace Ozeki
{

    [OzA_Form("ConfigOfModbus", TabPage = "General")]
    [DataContract(Name = "OzConf_CModbusConn", Namespace = "Ozeki")]
    public class OzConf_CModbusConn : OzConf_C_Chat
    {

        [OzA_List("Description")]
        public override string Description
        {
            get => Name;
        }

    }
}
