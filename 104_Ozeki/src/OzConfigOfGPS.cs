/*
 * GPS settings that differ from the base only by setting MsgType to Ozeki. OzC_GPS creates this as
 * its default so its Config cast holds.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Web;

namespace Ozeki
{
    [DataContract(Name = "OzConfigOfGPS", Namespace = nameof(Ozeki))]
    [OzA_FormHeader(DescriptionLabel = "Configure your GPS receiver. This can be an USB GPS or a serial/SPI/i2C GPS supporting the NMEA protocol.")]
    public class OzConfigOfGPS : OzConf_C_MeasureDevice
    {
        public OzConfigOfGPS()
        {
            MsgType = MessageType.Ozeki;
        }
    }
}
