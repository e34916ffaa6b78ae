using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// I/O Module
    /// </summary>
    [OzA_NiceTypeName("I/O Module")]
    [OzA_FormHeader(DescriptionLabel = "Setup your modbus I/O module.")]
    [DataContract(Name = "OzConfigOfModbusIOModule", Namespace = "Ozeki")]
    public class OzConfigOfModbusIOModule : OzConf_CModbusDev
    {
    }
}
