using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Connection configuration class to store the configuration the standard modbus device.
    /// </summary>
    [OzA_NiceTypeName("Digital counter")]
    [OzA_FormHeader(DescriptionLabel = "Setup your modbus digital conter.")]
    [DataContract(Name = "OzConfigOfModbusDigitalCounter", Namespace = "Ozeki")]
    public class OzConfigOfModbusDigitalCounter : OzConf_CModbusDev
    {
    }
}
