/*
 * Exposes an OzIpAddress as fields for the IPv6 part of a cluster network setup, with a prefix
 * length in place of a netmask. Only IP and PrefixLength carry list and form attributes; gateway
 * and DNS carry just an IPv6 validator. Setters write through to the configuration, and the
 * gateway setter normalizes the value first.
 */
using System.Net;
using System.Net.Sockets;

namespace Ozeki
{
    public class OzIPv6ConfigurationViewModel
    {
        public readonly OzIpAddress Configuration;

        /// <summary>
        /// A null argument becomes a fresh OzIpAddress, so the field is never null.
        /// </summary>
        public OzIPv6ConfigurationViewModel(OzIpAddress configuration)
        {
            (Configuration) = (configuration ?? new OzIpAddress());
        }

        [OzA_List("IP address")]
        [OzA_Form("IP address",
            Description =
                "Specify the IPv6 address used for the cluster network configuration.",
            Popup =
                "This field is required when IPv6 networking is enabled for the cluster, including Dual Stack configurations.",
            TabPage = "General", GroupBox = "IPv6 Address", GroupBoxHidden = true
        )]
        public string IP
        {
            get => Configuration.IPAddress;
            set => Configuration.IPAddress = value;
        }

        /// <summary>
        /// The bounds 0 and 128 span the bits of an IPv6 address.
        /// </summary>
        [OzA_List("PrefixLength", Label = "Prefix length")]
        [OzA_Form("PrefixLength", Label = "Prefix length", TabPage = "General", GroupBox = "IPv6 Address")]
        [OzA_Validator(typeof(OzValidator_IntInRange), Parameters = new object[] { 0, 128 })]
        public int PrefixLength
        {
            get => Configuration.PrefixLength;
            set => Configuration.PrefixLength = value;
        }

        [OzA_Validator(typeof(OzValidator_IPv6))]
        public string Gateway
        {
            get => Configuration.DefaultGateway;
            set
            {
                // With ScopeId cleared, "fe80::1%3" is stored as "fe80::1". A parsed IPv4 address
                // is stored in IPAddress's text form, and text that fails to parse is stored
                // unchanged.
                IPAddress.TryParse(value, out IPAddress parsedIp);
                if (parsedIp != null && parsedIp.AddressFamily == AddressFamily.InterNetworkV6)
                    parsedIp.ScopeId = 0;
                Configuration.DefaultGateway = parsedIp?.ToString() ?? value;
            }
        }
        
        [OzA_Validator(typeof(OzValidator_IPv6))]
        public string DNS1
        {
            get => Configuration.Dns;
            set => Configuration.Dns = value;
        }

        [OzA_Validator(typeof(OzValidator_IPv6))]
        public string DNS2
        {
            get => Configuration.Altdns;
            set => Configuration.Altdns = value;
        }
    }
}
