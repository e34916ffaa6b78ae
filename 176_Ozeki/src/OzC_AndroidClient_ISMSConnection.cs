/*
 * Declares an Android SMS client connection type with no members of its own. All connect,
 * disconnect and protocol-stack behavior comes from OzC_SMSClient_Android. This class also
 * declares IOzSMSNetConnection and IOzMonitored, and carries the same form, icon and description
 * attributes under its own data contract name.
 */
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_Icon("android.svg", Mini16x16 = "android.svg")]
    [OzA_NiceTypeName("Android SMS client", ShortName = "Android client")]
    [OzA_FormHeader(DescriptionLabel = "Please setup your Android SMS client. The app can be download from <a href=\"https://mobile-client.example\" target=\"_blank\">https://mobile-client.example</a>.")]
    [OzA_Description(DescriptionTitle = "Wireless connections (SMS, MMS)", Order = -990, Description = "The Android SMS client connection can be used to send SMS messages through an Android smartphone. Download the Android SMS app from the following URL to turn your Android mobile into an SMS modem: <a href=\"https://mobile-client.example\" target=\"_blank\">https://mobile-client.example</a>.")]
    [DataContract(Namespace = "Ozeki", Name = "OzC_AndroidClient_ISMSConnection")]
    class OzC_AndroidClient_ISMSConnection : OzC_SMSClient_Android, IOzSMSNetConnection, IOzMonitored
    {
    }
}
