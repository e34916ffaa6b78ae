using System.Runtime.Serialization;
using Ozeki.Smpp;

namespace Ozeki
{
    /// <summary>
    /// Settings of the SMPP client connection: the TCP link to the SMSC, the SMPP login and
    /// message settings, and the long SMS (segmentation) settings.
    /// </summary>
    [DataContract(Name = "OzConf_C_SMSClient_SMPP", Namespace = "Ozeki")]
    [OzA_NiceTypeName("SMPP client config")]
    [OzA_FormHeader(DescriptionLabel = "Please enter the SMPP SMS server settings.")]
    [KnownType(typeof(OzConf_P_TCPClient))]
    [KnownType(typeof(OzConf_P_SmppClient))]
    public class OzConf_C_SMSClient_SMPP : OzConf_C_SMSClient
    {
        [DataMember]
        [OzA_Form("TcpClientConfig", GroupBox = "Connect to server")]
        public OzConf_P_TCPClient TcpClientConfig { get; set; }

        [DataMember]
        [OzA_Form("SmppClientConfig")]
        public OzConf_P_SmppClient SmppClientConfig { get; set; }

        [DataMember]
        [OzA_Form("SegmentationConfig", TabPage = "Advanced")]
        public OzConf_P_SAR SegmentationConfig { get; set; }

        /// <summary>
        /// All sub-configs are created here, so a freshly built config never has a null section.
        /// </summary>
        public OzConf_C_SMSClient_SMPP()
        {
            TcpClientConfig = new OzConf_P_TCPClient();
            TcpClientConfig.NiceName = "SMPP client";
            SmppClientConfig = new OzConf_P_SmppClient();
            SegmentationConfig = new OzConf_P_SAR();
        }
    }
}
