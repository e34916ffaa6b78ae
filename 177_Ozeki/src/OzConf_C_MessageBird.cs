/*
 * Holds the MessageBird client settings: a protocol config shown on the form, and a serialized
 * segmentation config. The constructor sets the defaults: outgoing GSM7 segmentation off, incoming
 * reassembly off, no listener, a sample published URL and a name with a random numeric suffix.
 */
using System.Net;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("MessageBird config")]
    [DataContract(Name = "OzConf_C_MessageBird", Namespace = "Ozeki")]
    public class OzConf_C_MessageBird : OzConf_C_SMSClient
    {
        [DataMember]
        [OzA_Form("ProtocolConfig", GroupBox = "Credentials", TabPage = "General")]
        public OzConf_P_MessageBird ProtocolConfig { get; set; }

        [DataMember]
        public OzConf_P_SAR SegmentationConfig { get; set; }

        public OzConf_C_MessageBird()
        {
            ProtocolConfig                      = new OzConf_P_MessageBird();
            SegmentationConfig                  = new OzConf_P_SAR();
            SegmentationConfig.SegmentOutgoingTextGsm7 = false;
            SegmentationConfig.AssembleIncoming = false;
            ProtocolConfig.CreateListener       = false;
            ProtocolConfig.PublishedURL         = CreatePublicURLSample();
            ProtocolConfig.Name                 = "Messagbird_" + CyneTraStrings.RandomIntString();
        }

        private string CreatePublicURLSample()
        {
            int port     = OzWebserverGui.Instance.Conf_WebServer.Port;
            IPAddress ip = OzNetworkInfo.Instance.DefaultIP;
            return "https://" + ip + ":" + port;
        }
    }
}
