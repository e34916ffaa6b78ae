using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Temperature and humidity sensor
    /// </summary>
    [OzA_NiceTypeName("Temperature and humidity sensor")]
    [OzA_FormHeader(DescriptionLabel = "Setup your digital temperature/humidity sensor.")]
    [OzA_Icon("OzDHTController_TypeIcon.svg")]
    [DataContract(Name = "OzConfigOfModbusTempAndHumidySensor", Namespace = "Ozeki")]
    public class OzConfigOfModbusTempAndHumidySensor : OzConf_CModbusDev
    {
    }
}
