/*
 * Declares the infrared beacon as a Lego device type that adds only display and serialization
 * metadata to OzC_LegoDev and no behaviour of its own.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Infrared Beacon", ShortName = "Beacon")]
    [OzA_Icon("EV3_Beacon_TypeIcon.svg", Mini16x16 = "EV3_Beacon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Configure your infrared beacon.")]
    [OzA_Description("The IR beacon can send remote controller signals to the Lego IR sensor.")]
    [DataContract(Name = "OzC_LegoDev_Beacon", Namespace = "Ozeki")]
    public class OzC_LegoDev_Beacon : OzC_LegoDev {

    }
}
