/*
 * Holds the Android client's settings as two serialized sections, one for the TCP connection to
 * the phone and one for the Android SMS protocol, which OzC_SMSClient_Android passes to the
 * matching protocol layers when it connects.
 */
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_FormHeader(DescriptionLabel = "Please setup your Android SMS client. The app can be download from <a href=\"https://mobile-client.example\" target=\"_blank\">https://mobile-client.example</a>.")]
    [OzA_NiceTypeName("Android SMS client config")]
    [DataContract(Namespace = "Ozeki", Name = "OzConf_C_SMSClient_Android")]
    class OzConf_C_SMSClient_Android : OzConf_C_SMSClient
    {
        [OzA_Form("TcpClientConfig")]
        [DataMember]
        public OzConf_P_TCPClientAndroid TcpClientConfig { get; set; }

        [OzA_Form("AndroidSMSConfig")]
        [DataMember]
        public OzConf_P_AndroidSMS AndroidSMSConfig { get; set; }
    }
}
