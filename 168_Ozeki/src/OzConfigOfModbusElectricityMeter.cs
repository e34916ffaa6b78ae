using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Connection configuration class to store the configuration the standard modbus device.
    /// </summary>
    [OzA_NiceTypeName("Electricity meter")]
    [OzA_FormHeader(DescriptionLabel = "Setup your modbus electricity meter.")]
    [DataContract(Name = "OzConfigOfModbusElectricityMeter", Namespace = "Ozeki")]
    public class OzConfigOfModbusElectricityMeter : OzConf_CModbusDev
    {
    }
}
