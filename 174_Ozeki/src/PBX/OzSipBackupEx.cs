/*
 * Stores a SIP extension's registration (identity, contact, endpoints, protocol, expiry, last
 * registration time and user agent) as a managed item. It converts that record to and from the
 * VoIP library's SIPExtensionBackupInfo. The record's ID is the extension ID, so each extension
 * maps to one record.
 */
using Ozeki.VoIP;
using System;
using System.Runtime.Serialization;

namespace Ozeki.PBX
{
    [DataContract(Name = "OzSipBackupConfig", Namespace = "Ozeki.PBX")]
    public class OzSipBackupConfig : OzManagedItem
    {
        /// <summary>
        /// Not a data member itself; it reads and writes the managed item's ID, which is what gets
        /// stored.
        /// </summary>
        public string ExtensionID
        {
            get
            {
                return this.ID;
            }
            set
            {
                this.ID = value;
            }
        }

        [DataMember]
        public int Expires { get; set; }

        [DataMember]
        public string AuthName { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public OzSipAddressConfig Identity { get; set; }

        [DataMember]
        public OzSipAddressConfig Contact { get; set; }
        
        [DataMember]
        public OzSipEndpointBackupConfig LocalEndpoint { get; set; }
        
        [DataMember]
        public OzSipEndpointBackupConfig RemoteEndpoint { get; set; }
        
        [DataMember]
        public Ozeki.Network.TransportType Protocol { get; set; }

        /// <summary>
        /// Kept as text. The reverse conversion writes it with DateTime.ToString, and
        /// ToSipExtensionBackupInfo parses it back.
        /// </summary>
        [DataMember]
        public string LastRegisterDate { get; set; }

        [DataMember]
        public string UserAgent { get; set; }

        public OzSipBackupConfig()
        {
        }

        public SIPExtensionBackupInfo ToSipExtensionBackupInfo()
        {
            DateTime lastRegisterDate;
            // An empty or unparsable string leaves DateTime.MinValue. Parsing uses the current
            // culture, so the text reads back correctly only under a matching culture.
            DateTime.TryParse(LastRegisterDate, out lastRegisterDate);

            SIPExtensionBackupInfo ret = new SIPExtensionBackupInfo();
            ret.ExtensionID = ExtensionID;
            // A missing identity or contact stays null rather than becoming an empty address.
            ret.Identity = Identity != null ? Identity.ToSipAddress() : null;
            ret.Contact = Contact != null ? Contact.ToSipAddress() : null;
            ret.AuthName = AuthName;
            ret.LastRegisterDate = lastRegisterDate;
            ret.Expires = Expires;
            ret.Type = Type;
            ret.UserAgent = UserAgent;

            // A transport object is always created, even when both endpoints are missing and only
            // the protocol is set.
            ret.Transport = new TransportBackupInfo();
            if (LocalEndpoint != null)
            {
                ret.Transport.LocalEndPoint = OzSipEndpointBackupInfoEx.ToSipEndpointBackupConfig(LocalEndpoint);
            }
            if (RemoteEndpoint != null)
            {
                ret.Transport.RemoteEndPoint = OzSipEndpointBackupInfoEx.ToSipEndpointBackupConfig(RemoteEndpoint);
            }
            ret.Transport.Protocol = Protocol;

            return ret;
        }
    }

    public static class OzSIPExtensionBackupInfoEx
    {
        /// <summary>
        /// Identity, Contact and Transport are used without null checks, so the source info must
        /// carry all three. A missing LastRegisterDate becomes an empty string.
        /// </summary>
        public static OzSipBackupConfig ToSipExtensionBackupConfig(this SIPExtensionBackupInfo info)
        {
            OzSipBackupConfig ret = new OzSipBackupConfig()
            {
                ExtensionID = info.ExtensionID,
                Identity = OzSipAddressConfigEx.ToSipAddressConfig(info.Identity),
                Contact = OzSipAddressConfigEx.ToSipAddressConfig(info.Contact),
                AuthName = info.AuthName,
                Expires = info.Expires,
                LastRegisterDate = info.LastRegisterDate?.ToString() ?? string.Empty,

                LocalEndpoint = OzSipEndpointBackupInfoEx.ToSipEndpointBackupConfig(info.Transport.LocalEndPoint),
                RemoteEndpoint = OzSipEndpointBackupInfoEx.ToSipEndpointBackupConfig(info.Transport.RemoteEndPoint),
                Protocol = info.Transport.Protocol,

                Type = info.Type,
                UserAgent = info.UserAgent
            };
            return ret;
        }
    }
}
