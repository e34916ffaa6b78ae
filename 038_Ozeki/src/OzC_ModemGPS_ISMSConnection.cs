/*
 * Reuses the modem GPS connection unchanged and only adds the SMS network connection and monitored
 * interfaces, so the same receiver can be selected wherever those interfaces are listed.
 */
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_Icon("GPSTypeIcon.svg")]
    [OzA_NiceTypeName("Modem GPS")]
    [OzA_FormHeader(DescriptionLabel = "Configure your Ozeki 4G LTE SMS Modem GPS receiver.")]
    [OzA_Description("The Modem GPS connection allows you to receive GPS coordinates from your Ozeki 4G LTE SMS Modem.", DescriptionTitle = "Wireless connections (SMS, MMS)", Order = -980)]
    [DataContract(Name = "OzC_ModemGPS_ISMSConnection", Namespace = "Ozeki")]
    internal class OzC_ModemGPS_ISMSConnection : OzC_ModemGPS, IOzSMSNetConnection, IOzMonitored
    {

    }
}
