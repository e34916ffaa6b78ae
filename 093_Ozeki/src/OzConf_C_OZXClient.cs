/*
 * Stored settings for an OZX client connection: the TCP endpoint, login name and password, and
 * whether delivery reports are requested. The list description is built from the TCP endpoint.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("OZX client config")]
    [OzA_FormHeader(DescriptionLabel = "Please enter the OZX server settings.")]
    [DataContract(Name = "OzConf_C_OZXClient", Namespace = "Ozeki")]
    public class OzConf_C_OZXClient : OzConf_C
    {
        [OzA_List("Description")]
        public override string Description
        {
            get
            {
                return "ozx://" + this.TcpClientConfig.RemoteHost + ":" + this.TcpClientConfig.RemotePort.ToString();
            }
        }

        [DataMember]
        [OzA_Form("TcpClientConfig", GroupBox = "Connect to server")]
        public OzConf_P_TCPClient TcpClientConfig { get; set; }

        [DataMember]
        [OzA_Form("Username", Type = typeof(OzGPC_TextBox), InitParameters = new object[] { "", "", "Username" }, Label = "Username", TabPage = "General", After = "(System ID)", GroupBox = "Connect to server")]
        public string Username { get; set; }

        [DataMember]
        [OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), InitParameters = new object[] { "Password" }, Label = "Password", TabPage = "General", GroupBox = "Connect to server", Below = "(To use SSL/TLS click on the Advanced tab)")]
        [OzA_Details_ControlTable(Section = "Connection", Label = "SSL", Type = typeof(OzGPC_CheckboxIndication))]
        public string Password { get; set; }

        [DataMember]
        [OzA_Form("DeliveryReportMode", Type = typeof(OzGPC_ComboBox_Enum<OzDeliveryReportMode>), GroupBox = "Delivery reports", TabPage = "Advanced", GroupBoxHidden = true, Description = "Select how delivery reports should be handled")]
        public OzConf_C_OZXClient.OzDeliveryReportMode DeliveryReportMode { get; set; }

        /// <summary>
        /// A TCP config is always created, so Description and the client's Host never see a null
        /// TcpClientConfig on a new instance. Logging starts on here; OzC_OZXClient's default
        /// config turns it off afterwards.
        /// </summary>
        public OzConf_C_OZXClient()
        {
            this.TcpClientConfig = new OzConf_P_TCPClient();
            this.TcpClientConfig.NiceName = "OZX client";
            this.TcpClientConfig.CanLogCommunication = true;
        }

        /// <summary>
        /// Enabled is the first member, so an unset DeliveryReportMode means delivery reports are
        /// requested.
        /// </summary>
        public enum OzDeliveryReportMode
        {
            [OzA_NiceTypeName("Request delivery reports")]
            Enabled,
            [OzA_NiceTypeName("Do not request delivery reports")]
            Disabled,
        }
    }
}
