using Ozeki.Network;
using Ozeki.Common;
using Ozeki.Media;
namespace Ozeki.VoIP
{
    /// <summary>
    ///   VoIP phone line configuration class which should include all of the 
    ///   required information to helps the VoIP phone line object 
    ///   to operate. The configuration holds the SIP account configuration and 
    ///   network related information as well.
    /// </summary>
    public class PhoneLineConfiguration : ISIPClientConfiguration
    {
        /// <summary>
        /// SIP account this line registers with; set by the public constructor and shared, not
        /// copied, by Clone.
        /// </summary>
        public SIPAccount SIPAccount { get; set; }

        /// <summary>
        ///   <para>
        ///     Gets or sets the local SIP Endpoint. It should describe on which local IP 
        ///     and port the VoIP phone should operate. Usually the phone line 
        ///     automatically specifies its local SIP endpoint. Set only if required.
        ///   </para>
        ///   <para>If the local port is 0 the phone line will detect a valid SIP port.</para>
        /// </summary>
        /// <example>SIP endpoint:
        /// <code language="cs">
        ///   //Configuration sipLineConfig should be created
        ///   sipLineConfig.LocalAddress = "192.168.1.2";
        ///   sipLineConfig.LocalPort = 5060;
        /// </code>
        /// </example>
        public string LocalAddress { get; set; }

        /// <summary>
        ///   Gets or sets the local SIP port.
        /// </summary>
        public int LocalPort { get; set; }

        /// <summary>
        /// Not copied by Clone, so a cloned configuration always has 0 here.
        /// </summary>
        public int LocalOutgoingTcpPort { get; set; }

        /// <summary>
        ///   Sets or gets the transport type of the SIP account. 
        ///   To use TLS or DTLS the transport can be defined here.
        /// </summary>
        public TransportType TransportType { get; set; }

        /// <summary>
        ///   Gets or sets the SRTP configuration
        /// </summary>
        public SRTPMode SRTPMode { get; set; }

        /// <summary>
        ///   Gets or sets the expiration time (in sec) of the registration. You have to reregister after 
        ///   registration expired to keep in service. Only set if really required.
        /// </summary>
        public int ExpirationTime { get; set; }

        /// <summary>
        ///   Gets or sets the number of seconds the client reregistration precedes 
        ///   the registration expired event. If the setting is less or equal than zero it will use
        ///   a default value, so users does not have to set this.
        ///   Usually it is not required to change this setting.
        /// </summary>
        public int RegisterBeforeExpires { get; set; }

        /// <summary>
        /// Settings for NAT (Network address translation) services.
        /// </summary>
        public INatConfiguration NatConfig { get; set; }
        /// <summary>
        /// Sets how the VoIP phone should send the keep alive packet to keep the connection alive
        /// </summary>
        public KeepAliveMode KeepAliveMode { get; set; }
        /// <summary>
        /// Sets after how many seconds the keep alive packet should be sent again.
        /// </summary>
        public int KeepAliveInterval { get; set; }
        ///<summary>
        /// Inbound call mapping from SIP request to Dialog
        /// </summary>
        public InboundCallHeaderMapping InboundCallMapping { get; set; }
        ///<summary>
        /// Outbound call mapping from Dialog to SIP request
        /// </summary>
        public IOutboundCallHeaderMapping OutboundCallMapping { get; set; }

        //ISIPConfiguration

        bool ISIPConfiguration.UseOutboundProxyAddress { get { return UseOutboundProxyAddress(); } }
        /// <summary>
        /// The phone line always reports an explicit identity to the SIP layer.
        /// </summary>
        bool ISIPConfiguration.ExplicitIdentity { get { return true; } }

        //ctor

        protected PhoneLineConfiguration()
        {
            // Defaults are assigned first so that SetDefaults below only has to repair values that
            // are out of range.
            TransportType = PhoneLineConfigurationDefaults.TransportType;
            SRTPMode = PhoneLineConfigurationDefaults.SRTPMode;
            ExpirationTime = PhoneLineConfigurationDefaults.DefaultExpirationTime;
            RegisterBeforeExpires = PhoneLineConfigurationDefaults.RegisterBeforeExpires;
            NatConfig = PhoneLineConfigurationDefaults.NatConfig;
            KeepAliveMode = PhoneLineConfigurationDefaults.KeepAliveMode;
            InboundCallMapping = new InboundCallHeaderMapping();
            OutboundCallMapping = new OutboundCallHeaderMapping();
            // KeepAliveInterval is still 0 at this point, so SetDefaults always raises it to the
            // default of 60 seconds.
            this.SetDefaults();
        }
        /// <summary>
        /// Public entry point; the parameterless constructor is protected so every configuration
        /// carries an account reference, which may still be null.
        /// </summary>
        public PhoneLineConfiguration(SIPAccount sipAccount)
            : this()
        {
            SIPAccount = sipAccount;
        }

        /// <summary>
        /// Shallow in places: the account, NatConfig and OutboundCallMapping are shared with the
        /// source and only InboundCallMapping is cloned. A subclass must override this to keep its
        /// own type and fields.
        /// </summary>
        public virtual PhoneLineConfiguration Clone()
        {
            return new PhoneLineConfiguration(this.SIPAccount)
            {
                LocalAddress = this.LocalAddress,
                LocalPort = this.LocalPort,
                TransportType = this.TransportType,
                SRTPMode = this.SRTPMode,
                ExpirationTime = this.ExpirationTime,
                RegisterBeforeExpires = this.RegisterBeforeExpires,
                NatConfig = this.NatConfig,
                KeepAliveMode = this.KeepAliveMode,
                KeepAliveInterval = this.KeepAliveInterval,
                InboundCallMapping = this.InboundCallMapping.Clone(),
                OutboundCallMapping = this.OutboundCallMapping
            };
        }

        /// <summary>
        /// Subclasses may override this to turn off outbound proxy use; the base class always
        /// returns true.
        /// </summary>
        protected virtual bool UseOutboundProxyAddress()
        {
            return true;
        }
    }

    public static class SIPClientConfigurationEx
    {
        /// <summary>
        /// Repairs values that are not usable; valid values are left unchanged, so calling it more
        /// than once does no harm.
        /// </summary>
        public static void SetDefaults(this PhoneLineConfiguration config)
        {
            // Zero or negative falls back to 30 seconds before expiry.
            if (config.RegisterBeforeExpires <= 0)
            {
                config.RegisterBeforeExpires = PhoneLineConfigurationDefaults.RegisterBeforeExpires;
            }

            // Zero or negative falls back to 3600 seconds.
            if (config.ExpirationTime <= 0)
            {
                config.ExpirationTime = PhoneLineConfigurationDefaults.DefaultExpirationTime;
            }
            if (config.NatConfig == null)
            {
                config.NatConfig = PhoneLineConfigurationDefaults.NatConfig;
            }
            // Intervals of 5 seconds or less are treated as unset. For example, 5 becomes 60 while
            // 6 is kept.
            if (config.KeepAliveInterval <= 5)
            {
                config.KeepAliveInterval = PhoneLineConfigurationDefaults.KeepAliveInterval;
            }
        }
    }

    public static class PhoneLineConfigurationDefaults
    {
        public static TransportType TransportType { get { return TransportType.Udp; } }

        public static SRTPMode SRTPMode { get { return SRTPMode.None; } }

        public static int DefaultExpirationTime { get { return 3600; } }

        public static int RegisterBeforeExpires { get { return 30; } }

        /// <summary>
        /// Each read builds a new instance, so configurations never share a default NAT object.
        /// </summary>
        public static INatConfiguration NatConfig { get { return new NatConfiguration(NatTraversalMethod.None); } }

        public static KeepAliveMode KeepAliveMode { get { return KeepAliveMode.NONE; } }
        public static int KeepAliveInterval { get { return 60; } }
        /// <summary>
        /// Port 0 means the phone line picks a valid SIP port itself.
        /// </summary>
        public static int LocalPort { get { return 0; } }
    }
}
