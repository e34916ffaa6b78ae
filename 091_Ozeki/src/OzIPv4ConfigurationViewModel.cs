/*
 * Exposes an OzIpAddress as form and list fields for the IPv4 part of a cluster network setup.
 * Each property reads and writes straight through to the wrapped configuration, so edits land on
 * the object the caller passed. Netmask, gateway and both DNS fields carry an IPv4 validator,
 * while the IP field carries none here.
 */
using System.Net;

namespace Ozeki
{
    public class OzIPv4ConfigurationViewModel
    {
        public readonly OzIpAddress Configuration;

        /// <summary>
        /// A null configuration is replaced by a fresh OzIpAddress, so the readonly field is never
        /// null and every accessor can dereference it.
        /// </summary>
        public OzIPv4ConfigurationViewModel(OzIpAddress configuration)
        {
            (Configuration) = (configuration ?? new OzIpAddress());
        }

        [OzA_List("IP address")]
        [OzA_Form("IP address",
            Description =
                "Specify the IPv4 address used for the cluster network configuration.",
            Popup =
                "This field is required when IPv4 networking is enabled for the cluster, including Dual Stack configurations.",
            TabPage = "General", GroupBox = "IPv4 Address"
        )]
        public string IP
        {
            get => Configuration.IPAddress;
            set => Configuration.IPAddress = value;
        }

        [OzA_List("Netmask")]
        [OzA_Form("Netmask", TabPage = "General", GroupBox = "IPv4 Address")]
        [OzA_Validator(typeof(OzValidator_IPv4))]
        public string Netmask
        {
            get => Configuration.SubnetMask;
            set => Configuration.SubnetMask = value;
        }

        [OzA_List("Gateway")]
        [OzA_Form("Gateway", TabPage = "General", GroupBox = "IPv4 Address")]
        [OzA_Validator(typeof(OzValidator_IPv4))]
        public string Gateway
        {
            get => Configuration.DefaultGateway;
            set => Configuration.DefaultGateway = value;
        }

        [OzA_List("DNS1")]
        [OzA_Form("DNS1", Label = "DNS 1", TabPage = "General", GroupBox = "IPv4 Address")]
        [OzA_Validator(typeof(OzValidator_IPv4))]
        public string DNS1
        {
            // DNS1 maps to the configuration's Dns and DNS2 to Altdns; the labels "DNS 1" and "DNS
            // 2" only change what the form shows.
            get => Configuration.Dns;
            set => Configuration.Dns = value;
        }

        [OzA_List("DNS2")]
        [OzA_Form("DNS2", Label = "DNS 2", TabPage = "General", GroupBox = "IPv4 Address")]
        [OzA_Validator(typeof(OzValidator_IPv4))]
        public string DNS2
        {
            get => Configuration.Altdns;
            set => Configuration.Altdns = value;
        }
    }
}
