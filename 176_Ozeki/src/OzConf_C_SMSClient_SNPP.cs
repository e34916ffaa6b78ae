/*
 * Holds the configuration of an SNPP client connection as three serializable sub-configurations:
 * TCP client, SNPP layer and segmentation. Form attributes place them on the settings form, with
 * segmentation on the Advanced tab. KnownType entries list the TCP client and SNPP layer config
 * types for the data contract serializer.
 */
using Ozeki;
using System.Runtime.Serialization;


namespace Ozeki
{
    [DataContract(Name = "OzConf_C_SMSClient_SNPP", Namespace = "Ozeki")]
    [OzA_NiceTypeName("SNPP client config")]
    [OzA_FormHeader(DescriptionLabel = "Please enter the SNPP server settings.")]
    [KnownType(typeof(OzConf_P_TCPClient))]
    [KnownType(typeof(OzConf_SNPPClient))]
    //--------------------------------------------------------------------------
    public class OzConf_C_SMSClient_SNPP : OzConf_C_SMSClient
    {

        #region PUBLIC_PROPERTIES
        //------------------------------------------------------------------------------
        [DataMember]
        [OzA_Form("TcpClientConfig", GroupBox = "Connect to server")]
        public OzConf_P_TCPClient TcpClientConfig { get; set; }

        //------------------------------------------------------------------------------
        [DataMember]
        [OzA_Form("SNPPClientConfig")]
        public OzConf_SNPPClient SNPPClientConfig { get; set; }

        /// <summary>
        /// Segmentation settings; the client copies its own ID into this object before connecting.
        /// </summary>
        [DataMember]
        [OzA_Form("SegmentationConfig", TabPage = "Advanced")]
        public OzConf_P_SAR SegmentationConfig { get; set; }

        #endregion


        //------------------------------------------------------------------------------
        public OzConf_C_SMSClient_SNPP()
        {
            // All three sub-configurations are created here, so a newly constructed instance has
            // none of them null.
            TcpClientConfig = new OzConf_P_TCPClient();
            SNPPClientConfig = new OzConf_SNPPClient();
            SegmentationConfig = new OzConf_P_SAR();
        }
    }
}
