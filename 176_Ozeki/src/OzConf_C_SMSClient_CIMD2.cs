/*
 * Gathers a CIMD2 client's per-layer settings into one serializable object: TCP connection, CIMD2
 * credentials and window, segmentation, and checksum. OzC_SMSClient_CIMD2 hands each sub-config to
 * its matching stack layer.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName( "CIMD2 client config" )]
    [OzA_FormHeader( DescriptionLabel = "Please enter the CIMD2 SMS server settings." )]
    [KnownType( typeof( OzConf_P_TCPClient ) )]
    [DataContract( Name = "OzConf_C_SMSClient_CIMD2", Namespace = "Ozeki" )]
    public class OzConf_C_SMSClient_CIMD2 : OzConf_C_SMSClient
    {
        [OzA_List( "Description" )]
        public override string Description
        {
            get
            {
                return "cimd2://" + TcpClientConfig.RemoteHost + ":" + TcpClientConfig.RemotePort.ToString();
            }
        }

        [OzA_Form("TCPClientConfig", GroupBox = "Connect to server")]
		[DataMember]
        public OzConf_P_TCPClient TcpClientConfig { get; set;}

        [OzA_Form("CIMD2ClientConfig")]
        [DataMember]
        public OzConf_CIMD2Client Cimd2 { get; set; }

        [OzA_Form("SegmentationConfig", TabPage = "Advanced")]
        [DataMember]
        public OzConf_P_SAR SegmentationConfig { get; set;}

        [OzA_Form("ChecksumConfig", TabPage = "Advanced")]
        [DataMember]
        public OzConf_CIMD2Checksum ChecksumConfig { get; set;}

        public OzConf_C_SMSClient_CIMD2()
        {
            // DataContractSerializer does not run constructors, so when a config is loaded its
            // sub-configs come only from the serialized data.
            TcpClientConfig = new OzConf_P_TCPClient();
            TcpClientConfig.NiceName = "CIMD2 client";
            // OzC_SMSClient_CIMD2.CreateDefaultConfig turns this back off.
            TcpClientConfig.CanLogCommunication = true;
            Cimd2 = new OzConf_CIMD2Client();
            SegmentationConfig = new OzConf_P_SAR();
            ChecksumConfig = new OzConf_CIMD2Checksum();
        }

    }
}
