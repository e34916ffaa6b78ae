using System;
using System.Text.RegularExpressions;
using Ozeki.Common;
using System.Runtime.Serialization;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The data contract namespace and name are part of the serialized form, so renaming them
    /// breaks stored accounts.
    /// </summary>
    [DataContract(Namespace = "Ozeki.VoIP", Name = "SIPAccount")]
    public class SIPAccount
    {
        /// <summary>
        /// True when the server port was given explicitly. When false, request lines omit the port
        /// and the transport's default port is used.
        /// </summary>
        internal bool PortSet { get; private set; }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // PortSet is not stored; a loaded account uses its port like one built by the
            // parameterless constructor.
            PortSet = true;
        }

        internal static Regex ValidIpAddressRegex = new Regex(@"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");
        /// <summary>
        /// Needs at least one dot and may carry ":port" and a trailing slash; the pattern is not
        /// anchored at the end.
        /// </summary>
        internal static Regex ValidHostnameRegex = new Regex(@"^([a-zA-Z0-9_-]*(?:\.[a-zA-Z0-9_-]*)+):?([0-9]+)?/?");

        /// <summary>
        /// Gets or sets whether the SIP account requires registration. Almost always enable this.
        /// </summary>
        [DataMember]
        [OzA_Form("RegistrationRequired", Type = typeof(OzGPC_CheckBox), Label = "", LabelPosition = OzA.LabelPosition.After, After = "Registration required", Description = "Please provide the VoIP/SIP user account details. This information is used to register your VoIP phone line into a VoIP service provided by a VoIP PBX or VoIP service provider", Popup = "For VoIP providers and PBX systems this should be checked in most cases.")]
        public bool RegistrationRequired { get; set; }

        /// <summary>
        /// Gets or sets the display name of the VoIP user in the reistration request process. 
        /// This text-only part of the SIP address will be displayed as the caller ID on the phone you call.
        /// </summary>
        /// <example>
        /// Display name:
        /// <code language="cs">
        ///   //Registration required is true
        ///   //setting the sipAccountData ...
        ///   sipAccountData.DisplayName = "mydisplayname";
        /// </code>
        /// </example>        
        /// <example>
        /// Reigster name:
        /// <code language="cs">
        ///   //Registration required is true
        ///   //setting the sipAccountData ...
        ///   sipAccountData.RegisterName = "myregistername";
        /// </code>
        /// </example>        

        [DataMember]
        [OzA_Form("DisplayName", Type = typeof(OzGPC_TextBox), Label = "Display name", InitParameters = new object[] { "", "", "1327" }, Popup = "This is the phone number that will be displayed on the phone you call as the caller ID.")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the SIP user name. It usually means the SIP user extension.
        /// If the registration is not required just set the extension or user name to the SIP header.
        /// </summary>
        /// <example>
        /// User name:
        /// <code language="cs">
        ///   //Registration required is true
        ///   //setting the sipAccountData ...
        ///   sipAccountData.UserName = "myname@mytest.com";
        /// </code>
        /// </example>
        [DataMember]
        [OzA_Form("UserName", Type = typeof(OzGPC_TextBox), Label = "Username", InitParameters = new object[] { "", "", "1327" }, Popup = "This is the username used to login to the VoIP PBX or the system of the Voip provier.")]
        public string UserName { get; set; }

        /// <summary>
        ///  It can be a different name (identifier) to 
        ///  register to an account. It can be used for authentication in for example Sip Registrar, gateway, IP PBX.
        /// </summary>
        [DataMember]
        [OzA_Form("RegisterName", Type = typeof(OzGPC_TextBox), Label = "Register name", InitParameters = new object[] { "", "", "1327" }, Popup = "Usually this is the same as the user name, but some VoIP PBX systems require you a different registration name.")]
        public string RegisterName { get; set; }

        /// <summary>
        /// The SIP password that is used with the SIP user name.
        /// </summary>
        /// <example>
        /// Register password:
        /// <code language="cs">
        ///   //Registration required is true
        ///   //setting the sipAccountData ...
        ///   sipAccountData.RegisterPassword = "mypassword";
        /// </code>
        /// </example>
        [DataMember]
        [OzA_Form("RegisterPassword", Type = typeof(OzGPC_PasswordBoxSimple), Label = "Password", InitParameters = new object[] { "****" }, Popup = "This is the password used along with the register name to login to register/login to the VoIP PBX or the system of the Voip provier.")]
        public string RegisterPassword { get; set; }

        /// <summary>
        /// Gets or sets the IP Address or domain name (host name) of the SIP server.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("DomainServerHost", Type = typeof(OzGPC_TextBox), Label = "Domain", InitParameters = new object[] { "", "", "pbx.company.com" }, Popup = "Specify the IP address or hostname of the VoIP PBX or the system of the VoIP provider.")]
        public string DomainServerHost { get; set; }

        /// <summary>
        /// Gets or sets the port of the SIP server. The default value is 5060.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_Port))]
        [OzA_Form("DomainServerPort", Type = typeof(OzGPC_PortEditor), Label = "Port", CSSStyle = "width: 200px;", Popup = "Specify the SIP port number the VoIP PBX/VoIP service provider uses. In most cases this is 5060")]
        public int DomainServerPort { get; set; }

        /// <summary>
        /// Ip or host name with port of the outbound proxy of the SIP account. 
        /// It can be used for example when the destination in not well specified with "user@domain", for example the user is just an extension.
        /// </summary>
        [DataMember]
        [OzA_Form("OutboundProxy", Type = typeof(OzGPC_TextBox), Label = "Proxy", InitParameters = new object[] { "", "", "leave empty if unsure" }, Popup = "Usually you should leave this blank. It can be used if you connect throught a VoIP proxy to the VoIP PBX or VoIP service provider")]
        public string OutboundProxy { get; set; }

        // ctor
        /// <summary>
        ///   Empty constructor. Before this object uses, intialize the object.
        /// </summary>
        public SIPAccount()
        {
            // PortSet is true here, so an account built this way always sends its port unless the
            // port equals the transport default.
            RegistrationRequired = true;
            DisplayName = string.Empty;
            UserName = string.Empty;
            RegisterName = string.Empty;
            RegisterPassword = string.Empty;
            DomainServerHost = string.Empty;
            DomainServerPort = 5060;
            OutboundProxy = string.Empty;
            PortSet = true;
        }

        public override string ToString()
        {
            return DomainServerHost + ":" + DomainServerPort;
        }

        /// <summary>
        ///   Constructor of SIP user account with proxy.
        /// </summary>
        /// <param name="registrationRequired">Defines whether the registration is required.</param>
        /// <param name="displayName">Display name (should be longer then 4 characters).</param>
        /// <param name="userName">SIP user name.</param>
        /// <param name="registerName">Register name.</param>
        /// <param name="registerPassword">SIP Password.</param>
        /// <param name="domain">SIP domain (SIP server).</param>
        /// <param name="outboundProxy">Outbound proxy.</param>
        public SIPAccount(bool registrationRequired, string displayName, string userName, string registerName, string registerPassword, string domain, string outboundProxy)
            : this(registrationRequired, displayName, userName, registerName, registerPassword, domain, 5060, outboundProxy, false)
        {
        }

        /// <summary>
        ///   Constructor of SIP user account with domain port and proxy.
        /// </summary>
        /// <param name="registrationRequired">Defines whether the registration is required.</param>
        /// <param name="displayName">Display name (should be longer then 4 characters).</param>
        /// <param name="userName">SIP user name.</param>
        /// <param name="registerName">Register name.</param>
        /// <param name="registerPassword">SIP Password.</param>
        /// <param name="domainHost">SIP domain host (SIP server).</param>
        /// <param name="domainPort">SIP domain port (SIP server port).</param>
        public SIPAccount(bool registrationRequired, string displayName, string userName, string registerName, string registerPassword, string domainHost, int domainPort)
            : this(registrationRequired, displayName, userName, registerName, registerPassword, domainHost, domainPort, string.Empty, true)
        {
        }

        /// <summary>
        /// Constructor of SIP user account without proxy.
        /// </summary>
        /// <param name="registrationRequired">Defines whether the registration is required.</param>
        /// <param name="displayName">Display name (should be longer then 4 characters).</param>
        /// <param name="userName">SIP user name.</param>
        /// <param name="registerName">Register name.</param>
        /// <param name="registerPassword">SIP Password.</param>
        /// <param name="domain">SIP domain (SIP server).</param>
        public SIPAccount(bool registrationRequired, string displayName, string userName, string registerName, string registerPassword, string domain)
            : this(registrationRequired, displayName, userName, registerName, registerPassword, domain, 5060, string.Empty, false)
        {
        }

        /// <summary>
        /// Constructor of SIP user account with proxy.
        /// </summary>
        /// <param name="registrationRequired">Defines whether the registration is required.</param>
        /// <param name="displayName">Display name (should be longer then 4 characters).</param>
        /// <param name="userName">SIP user name.</param>
        /// <param name="registerName">Register name.</param>
        /// <param name="registerPassword">SIP Password.</param>
        /// <param name="domainServerHost">SIP domain host (SIP server).</param>
        /// <param name="domainServerPort">SIP domain port (SIP server port).</param>
        /// <param name="proxy">Outbound proxy.</param>
        public SIPAccount(bool registrationRequired, string displayName, string userName, string registerName, string registerPassword, string domainServerHost, int domainServerPort, string proxy)
            : this(registrationRequired, displayName, userName, registerName, registerPassword, domainServerHost, domainServerPort, proxy, true)
        {
        }

        /// <summary>
        /// Every public constructor funnels into this one. An explicit port embedded in the host,
        /// as in "host:5080", overrides domainServerPort and forces PortSet to true.
        /// </summary>
        private SIPAccount(bool registrationRequired, string displayName, string userName, string registerName, string registerPassword, string domainServerHost, int domainServerPort, string proxy, bool portSet)
        {
            // check for parameter validity

            RegistrationRequired = registrationRequired;
            DisplayName = displayName;
            UserName = userName;
            RegisterName = registerName;
            RegisterPassword = registerPassword;
            PortSet = portSet;

            // domain checking
            if (String.IsNullOrEmpty(domainServerHost))
            {
                // A null or empty host is rejected before any parsing takes place.
                throw new Ozeki.Common.VoIPException(10003, "Invalid domainServerHost value.");
            }
            OzTuple<string, int> domain = IPHelper.SplitAddress(domainServerHost, 0);
            DomainServerHost = domain.Item1;
            int port = domainServerPort;
            if(domain.Item2 != 0)
            {
                port = domain.Item2;
                PortSet = true;
            }
            // port checking
            if (port < 0 || port > 65535)
            {
                // Port 0 passes this check.
                throw new Ozeki.Common.VoIPException(10004, "The value of the domainServerPort has to be between 0 and 65535.");
            }

            DomainServerPort = port;

            // outboundProxy checking
            if (!String.IsNullOrEmpty(proxy) && !ValidHostnameRegex.IsMatch(proxy) && !ValidIpAddressRegex.IsMatch(proxy))
            {
                throw new Ozeki.Common.VoIPException(10019, "Invalid outbound proxy value.");
            }
            OutboundProxy = proxy;
        }

        /// <summary>
        /// OutboundProxy is not compared, so two accounts that differ only in their proxy are
        /// equal. A null string field throws here.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;
            if (obj == null)
                return false;
            SIPAccount other = obj as SIPAccount;
            if (other == null)
                return false;

            return this.DisplayName.Equals(other.DisplayName) &&
                   this.DomainServerHost.Equals(other.DomainServerHost) &&
                   this.DomainServerPort.Equals(other.DomainServerPort) &&
                   this.RegisterName.Equals(other.RegisterName) &&
                   this.RegisterPassword.Equals(other.RegisterPassword) &&
                   this.RegistrationRequired.Equals(other.RegistrationRequired) &&
                   this.UserName.Equals(other.UserName);
        }

        /// <summary>
        /// Summing the field hashes keeps equal accounts hashing equally and leaves OutboundProxy
        /// out, matching Equals. A null field throws here.
        /// </summary>
        public override int GetHashCode()
        {
            return this.DisplayName.GetHashCode() +
                   this.DomainServerHost.GetHashCode() +
                   this.DomainServerPort.GetHashCode() +
                   this.RegisterName.GetHashCode() +
                   this.RegisterPassword.GetHashCode() +
                   this.RegistrationRequired.GetHashCode() +
                   this.UserName.GetHashCode();
        }
    }

    public static class SIPAccountRequestLineEx
    {
        /// <summary>
        /// The port is dropped when it was never set or when it equals the transport's default. For
        /// example, UDP on port 5060 gives "host", while port 5080 gives "host:5080".
        /// </summary>
        public static string GetSIPHostPort(this SIPAccount sipAccount, TransportType transportType)
        {
            int defaultPort = transportType.GetDefaultPort();
            if (!sipAccount.PortSet)
            {
                return sipAccount.DomainServerHost;
            }
            if (sipAccount.DomainServerPort == defaultPort)
            {
                return sipAccount.DomainServerHost;
            }

            return String.Format("{0}:{1}", sipAccount.DomainServerHost, sipAccount.DomainServerPort);
        }

        public static SIPAddress AsSIPAddress(this SIPAccount acc, TransportType transportType)
        {
            string sipHostPort = acc.GetSIPHostPort(transportType);
            return new SIPAddress(AddrSpecType.Sip, acc.DisplayName, acc.UserName, sipHostPort);
        }

        /// <summary>
        /// The outbound proxy takes priority over the domain. A proxy with no port uses the
        /// transport default, and the domain port is used only if PortSet is true.
        /// </summary>
        public static Endpoint GetOutboundAddress(this SIPAccount sipAccount, TransportType transportType)
        {
            int defaultPort = transportType.GetDefaultPort();
            if (!String.IsNullOrEmpty(sipAccount.OutboundProxy))
            {
                OzTuple<string, int> outboundProxy = IPHelper.SplitAddress(sipAccount.OutboundProxy, 0);
                var port = outboundProxy.Item2 != 0 ? outboundProxy.Item2 : defaultPort;
                return new Endpoint(outboundProxy.Item1, transportType, port);
            }
            else
            {
                int port = defaultPort;
                if (sipAccount.PortSet)
                {
                    port = sipAccount.DomainServerPort;
                }
                return new Endpoint(sipAccount.DomainServerHost, transportType, port);
            }
        }

        /// <summary>
        /// Resolution is delegated, and the result may be null, which the factory checks for.
        /// </summary>
        public static System.Net.IPEndPoint GetRemoteEndPoint(this SIPAccount sipAccount, TransportType transportType)
        {
            Endpoint endpoint = GetOutboundAddress(sipAccount, transportType);
            return IPEndPointResolver.CreateIPEndPoint(endpoint.Address, endpoint.Port);
        }
        public static AuthInfo GetAuthInfo(this SIPAccount sipAccount)
        {
            return new AuthInfo(sipAccount.RegisterName, sipAccount.RegisterPassword);
        }
    }
}
