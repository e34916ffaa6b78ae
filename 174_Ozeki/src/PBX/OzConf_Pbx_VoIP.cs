/*
 * Holds the VoIP settings of the PBX as a serializable, form-editable object: the SIP ports, the
 * RTP port range, the addresses to listen on, which of TCP, UDP and TLS are enabled, NAT traversal
 * and the TLS certificate. The constructor fills in defaults and copies the host's current IP
 * addresses into AddressList. ListenedAddresses and ListenedAddressList both come from
 * getListenedAddresses, which pairs every configured address with every enabled transport.
 * Changing an address or a transport flag therefore shows up on the next read, with no extra call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Runtime.Serialization;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.PBX
{
    /// <summary>
    /// Configuration for the VoIP subsystem (encapsulates SIP endpoint, RTP ports, NAT traversal and TLS settings).
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("VoIP settings")]
    [OzA_Icon("OzTelephoneVoIP_Provider.png")]
    [DataContract(Namespace = "Ozeki.PBX", Name = "OzConf_Pbx_VoIP")]
    [OzA_FormHeader(DescriptionLabel = "Configure the VoIP settings of your phone system.")]
    public class OzConf_Pbx_VoIP : OzConf
    {
        /// <summary>
        /// Computes the full list of transport endpoints (address + port + protocol) that the PBX will listen on,
        /// based on configured <see cref="AddressList"/> and enabled transports (TCP, UDP, TLS).
        /// </summary>
        public List<OzTransportInfo> ListenedAddresses { get { return getListenedAddresses(); } }

        #region Form fields

        /// <summary>
        /// Names of the tab page and group boxes that the form attributes below refer to; fields
        /// sharing a GroupBox value are shown together.
        /// </summary>
        private const string TabPageVoIP = "VoIP";

        private const string GroupboxVoIP = "VoIP configuration";
        private const string GroupboxFirewall = "Firewall";
        private const string GroupboxTls = "TLS settings";

        /// <summary>
        /// Used for both the TCP and the UDP listeners in getListenedAddresses; TLS uses
        /// SecureSipServicePort instead.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_Port))]
        [OzA_Form("SipServicePort", Type = typeof(OzGPC_PortEditor), TabPage = TabPageVoIP, GroupBox = GroupboxVoIP, LabelPosition = OzA.LabelPosition.Before, CSSLabel = "text-align: left;", Label = "SIP Service port", Popup = "Ozeki PBX will receive connections on this port.", Order = 40)]
        public int SipServicePort { get; set; }

        [DataMember]
        [OzA_Validator(typeof(OzValidator_Port))]
        [OzA_Form("SecureSipServicePort", Type = typeof(OzGPC_PortEditor), TabPage = TabPageVoIP, GroupBox = GroupboxVoIP, LabelPosition = OzA.LabelPosition.Before, CSSLabel = "text-align: left;", Label = "Secure SIP Service port", Popup = "Ozeki PBX will receive secure connections on this port.", Order = 50)]
        public int SecureSipServicePort { get; set; }

        /// <summary>
        /// Lower end of the RTP media port range; the constructor sets 5000, with MaxRtpPort at
        /// 10000.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_Port))]
        [OzA_Form("MinRtpPort", Type = typeof(OzGPC_PortEditor), TabPage = TabPageVoIP, GroupBox = GroupboxVoIP, LabelPosition = OzA.LabelPosition.Before, CSSLabel = "text-align: left;", Label = "RTP port range (min)", Order = 60)]
        public int MinRtpPort { get; set; }

        [DataMember]
        [OzA_Validator(typeof(OzValidator_Port))]
        [OzA_Form("MaxRtpPort", Type = typeof(OzGPC_PortEditor), TabPage = TabPageVoIP, GroupBox = GroupboxVoIP, LabelPosition = OzA.LabelPosition.Before, CSSLabel = "text-align: left;", Label = "RTP port range (max)", Popup = "RTP Port range that the PBX will use in RTP media communication.", Order = 70)]
        public int MaxRtpPort { get; set; }

        /// <summary>
        /// The constructor fills this with the host addresses found at construction time. A null
        /// list makes getListenedAddresses return an empty list rather than throw.
        /// </summary>
        [DataMember]
        [OzA_Form("AddressList", Type = typeof(OzGPC_GeneratedCheckBox_PbxAddress), TabPage = TabPageVoIP, GroupBox = GroupboxVoIP, LabelPosition = OzA.LabelPosition.Above, Label = "Addresses", Popup= "IP addresses the PBX will use for accepting VoIP calls.", Order = 80)]
        public OzPbxAddressList AddressList { get; set; }

        /// <summary>
        /// Order values 10–30 put the three transport switches ahead of the ports (40–70) and
        /// addresses (80). Only UDP is switched on by the constructor; TLS and TCP start false.
        /// </summary>
        [DataMember]
        [OzA_Form("UseTlsTransportType", TabPage = TabPageVoIP, GroupBox = GroupboxVoIP, LabelPosition = OzA.LabelPosition.Above, Label = "",
            Description = "These settings are configuration options and connection features concerning all SIP extensions installed in your system.",
            After = "<b>Use TLS transport type</b>", Popup = "Protocol to use for secure SIP communication. If enabled, please upload a certificate in the TLS settings section below.",
          Order = 10)]
        public bool UseTlsTransportType { get; set; }

        [DataMember]
        [OzA_Form("UseTcpTransportType", TabPage = TabPageVoIP, GroupBox=GroupboxVoIP, LabelPosition = OzA.LabelPosition.Above, Label = "",
            After = "<b>Use TCP transport type</b>", Popup="Protocol to use for SIP communication.",
            Order = 20)]
        public bool UseTcpTransportType { get; set; }

        [DataMember]
        [OzA_Form("UseUdpTransportType", TabPage = TabPageVoIP, GroupBox = GroupboxVoIP, LabelPosition = OzA.LabelPosition.Above, Label = "",
            After = "<b>Use UDP transport type</b>", Popup = "Protocol to use for SIP communication.",
            Order = 30)]
        public bool UseUdpTransportType { get; set; }

        /// <summary>
        /// The constructor picks STUN and sets STUNServerAddress to go with it.
        /// </summary>
        [DataMember]
        [OzA_Form("NatTraversalMethod", TabPage = TabPageVoIP, GroupBox = GroupboxFirewall, GroupBoxHidden = true, LabelPosition = OzA.LabelPosition.Before, Label = "NAT traversal method", Description = "You can specify these network settings for controlling the availability of your PBX.", CSSStyle = "width: 100%;", Order = 90)]
        public OzPbx_NatTraversalMethod NatTraversalMethod { get; set; }

        /// <summary>
        /// Validated as host or IP plus port, unlike PublicIpAddress, which is validated without a
        /// port.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_HostOrIpPlusPort))]
        [OzA_Form("STUNServerAddress", TabPage = TabPageVoIP, GroupBox = GroupboxFirewall, LabelPosition = OzA.LabelPosition.Above, Label = "Discover public IP address using STUN server", Popup = "Your public IP address needs to be sent to peers, when you make calls outside your LAN. Please specify how this IP address should be determined.", CSSStyle = "width: 100%;", Order = 100)]
        public string STUNServerAddress { get; set; }

        [DataMember]
        [OzA_Validator(typeof(OzValidator_HostOrIp))]
        [OzA_Form("PublicIpAddress", TabPage = TabPageVoIP, GroupBox = GroupboxFirewall, LabelPosition = OzA.LabelPosition.Above, Label = "Enter public IP address manually", CSSStyle = "width: 100%;", Order = 110)]
        public string PublicIpAddress { get; set; }

        /// <summary>
        /// Edited through a certificate uploader control in its own TLS group;
        /// TlsCertificatePassword follows it with Order 201.
        /// </summary>
        [DataMember]
        [OzA_Form("TlsCertificatePath", Type = typeof(OzGPC_UploaderCertificate), TabPage = TabPageVoIP, GroupBox = GroupboxTls, GroupBoxHidden = true, LabelPosition = OzA.LabelPosition.Above, Label = "Certificate (.pfx)", Description = "Upload a certificate to use for TLS transport. If no certificate is provided, a self signed certificate will be generated.", Order = 200)]
        public string TlsCertificatePath { get; set; }

        [DataMember]
        [OzA_Form("TlsCertificatePassword", Type = typeof(OzGPC_PasswordBox), TabPage = TabPageVoIP, GroupBox=GroupboxTls, Label = "Password", After="(optional)",
            Order = 201)]
        public string TlsCertificatePassword { get; set; }

        #endregion

        /// <summary>
        /// Only newly constructed instances get these defaults; DataContractSerializer does not run
        /// constructors, so deserialized objects take their values from the stored data.
        /// </summary>
        public OzConf_Pbx_VoIP()
        {
            UseUdpTransportType = true;

            SipServicePort = 5060;
            SecureSipServicePort = 5061;
            MinRtpPort = 5000;
            MaxRtpPort = 10000;

            NatTraversalMethod = OzPbx_NatTraversalMethod.STUN;
            STUNServerAddress = "stun.l.google.com:19302";

            // Queries the network interfaces, so the default list depends on the machine at the
            // moment of construction.
            createDefaultAddressList();
        }

        private void createDefaultAddressList()
        {
            // Each IP address is converted to its string form before being wrapped in an
            // OzPbxAddressList.
            List<string> addresses = OzNetworkInfo.Instance.GetIPAddresses().Select(x => x.ToString()).ToList(); 
            AddressList = new OzPbxAddressList(addresses);
        }

        /// <summary>
        /// Builds a fresh list on every call. For each address it adds a Tcp and a Udp entry on
        /// SipServicePort and a Tls entry on SecureSipServicePort, in that order, for whichever
        /// flags are set. Example: one address A with the defaults (only UDP) gives one entry, Udp
        /// on 5060. Enabling TLS as well gives Udp on 5060, then Tls on 5061. With no transport
        /// enabled the list is empty even when addresses exist.
        /// </summary>
        private List<OzTransportInfo> getListenedAddresses()
        {
            List<OzTransportInfo> listenedAddrs = new List<OzTransportInfo>();
            if (AddressList == null)
                return listenedAddrs;

            foreach (string address in AddressList)
            {
                if (UseTcpTransportType)
                    listenedAddrs.Add(new OzTransportInfo(address, TransportType.Tcp, SipServicePort));
                if (UseUdpTransportType)
                    listenedAddrs.Add(new OzTransportInfo(address, TransportType.Udp, SipServicePort));
                if (UseTlsTransportType)
                    listenedAddrs.Add(new OzTransportInfo(address, TransportType.Tls, SecureSipServicePort));
            }

            return listenedAddrs;
        }

        public string ListenedAddressList()
        {
            StringBuilder sb = new StringBuilder();
            foreach (OzTransportInfo tp in getListenedAddresses())
            {
                // The separator goes before every entry except the first, so the result has no
                // trailing "; ".
                if (sb.Length > 0)
                    sb.Append("; ");

                sb.Append(tp.TransportType.ToString() + "://");
                sb.Append(tp.ListenedAddress + ":" + tp.Port.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Matches the OzA_NiceTypeName text on the class.
        /// </summary>
        public const string ConfigName = "VoIP settings";
    }
}
