/*
 * Holds the serializable settings of a UCP/EMI SMS client in three blocks: the UCP connection
 * itself, throttling and long-message segmentation. The OzA_Form attributes place each block on
 * the settings form, with throttling in its own group box and segmentation on the Advanced tab.
 * The constructor fills every block with a fresh default object. DataContractSerializer does not
 * run constructors, so a deserialized instance has only the blocks present in the stored data.
 */
using System.Runtime.Serialization;
using Ozeki.Libs;
using Ozeki.Common;
using Ozeki.Smpp;

namespace Ozeki
{
    /// <summary>
    /// Context of UCP protocol
    /// </summary>
    [DataContract(Name = "OzConf_C_SMSClient_UCP", Namespace = "Ozeki")]
    [OzA_NiceTypeName("UCP client config")]
    [OzA_FormHeader(DescriptionLabel = "Please enter the UCP/EMI SMS server settings.")]
    [KnownType(typeof(OzConf_P_TCPClient))]
    [KnownType(typeof(OzConf_P_SmppClient))]
    [KnownType(typeof(OzConf_P_Throttling))]
    public class OzConf_C_SMSClient_UCP : OzConf_C_SMSClient
    {
        /// <summary>
        /// Ucp client configuration
        /// </summary>
        [DataMember]
        [OzA_Form("UCPClientConfig")]
        public OzConf_UcpClient UcpClientConfig { get; set; }

        /// <summary>
        /// Throttling configuration
        /// </summary>
        [DataMember]
        [OzA_Form("ThrottlingConfig", GroupBox = "Throttling")]
        public OzConf_P_Throttling ThrottlingConfig { get; set; }

        /// <summary>
        /// Segmentation (long SMS) handling settings
        /// </summary>
        [DataMember]
        [OzA_Form("SegmentationConfig", TabPage = "Advanced")]
        public OzConf_P_SAR SegmentationConfig { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public OzConf_C_SMSClient_UCP()
        {
            // All three blocks are created up front so that a newly made config can be shown and
            // edited without null checks on any section.
            UcpClientConfig = new OzConf_UcpClient();
            ThrottlingConfig = new OzConf_P_Throttling();
            SegmentationConfig = new OzConf_P_SAR();
        }
    }
}
