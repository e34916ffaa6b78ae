using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// API command category enumerator.
    /// </summary>
    [DataContract]
    public enum OzApi_CommandCategory
    {
        /// <summary>API extension.</summary>
        [EnumMember]
        ApiExtension,
        /// <summary>3PCC</summary>
        [EnumMember]
        ThirdPartyCallControl,
        /// <summary>System configuration</summary>
        [EnumMember]
        SystemConfiguration,
        /// <summary>Routing</summary>
        [EnumMember]
        Routing,
        /// <summary>Reporting</summary>
        [EnumMember]
        Reporting,
        /// <summary>Misc</summary>
        [EnumMember]
        Misc
    }
}
