/*
 * A serializable form of a SIP address, with extension methods that convert it to and from the
 * VoIP library's SIPAddress. This lets backup records be stored as data contracts.
 */
using Ozeki.VoIP;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki.PBX
{
    [DataContract(Name = "OzSipAddressConfig", Namespace = "Ozeki.PBX")]
    public class OzSipAddressConfig
    {
        [DataMember]
        public AddrSpecType AddrSpecType { get; set; }
        
        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string Address { get; set; }
        
        [DataMember]
        public OzSipAddressList Parameters { get; set; }

        public OzSipAddressConfig()
        {
            // Starts with an empty parameter list so the conversion to SIPAddress can loop over it
            // without a null check.
            Parameters = new OzSipAddressList();
        }
    }

    public static class OzSipAddressConfigEx
    {
        public static SIPAddress ToSipAddress(this OzSipAddressConfig config)
        {
            SIPAddress ret = new SIPAddress();

            ret.UserName = config.UserName;
            ret.DisplayName = config.DisplayName;
            ret.AddrSpecType = config.AddrSpecType;
            ret.Parameters = new List<SIPParam>();

            // The host and port are applied only when an address is present; otherwise SetHostPort
            // is not called.
            if (!string.IsNullOrEmpty(config.Address))
            {
                ret.SetHostPort(config.Address);
            }
            
            foreach (var c in config.Parameters)
            {
                // Each parameter goes through ToSipAddressParam, so the list holds
                // OzSipAddressParam objects, which are also SIPParam.
                ret.Parameters.Add(c.ToSipAddressParam());
            }

            return ret;
        }

        /// <summary>
        /// Expects a non-null address whose Parameters list is not null, since both are read
        /// without checks. The address string is copied as it is.
        /// </summary>
        public static OzSipAddressConfig ToSipAddressConfig(this SIPAddress address)
        {
            OzSipAddressConfig ret = new OzSipAddressConfig();
            ret.UserName = address.UserName;
            ret.DisplayName = address.DisplayName;
            ret.AddrSpecType = address.AddrSpecType;
            ret.Address = address.Address;
            foreach (var p in address.Parameters)
            {
                ret.Parameters.Add(p.ToSipAddressParam());
            }

            return ret;
        }
    }

    /// <summary>
    /// A named list type so the parameter collection can be a data member.
    /// </summary>
    public class OzSipAddressList : OzList<OzSipAddressParam>
    {
        public OzSipAddressList()
        {
        }

        public OzSipAddressList(List<OzSipAddressParam> list)
            : base(list)
        {
        }
    }
}
