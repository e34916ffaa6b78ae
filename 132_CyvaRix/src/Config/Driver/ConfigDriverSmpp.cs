/*
 * Carries the SMPP connection settings as public fields marked for data contract serialization,
 * each tagged with its ConfigName key; protocol version, transport mode and number formats are
 * enums from CyvaRix.Config.Types.
 */
using System.Runtime.Serialization;
using CyvaRix.Config.Types;

namespace CyvaRix.Config.Driver
{
    /// <summary>
    /// Settings of the SMPP connection ("SMPP").
    /// </summary>
    [DataContract(Namespace = "http://www.sms-gateway.example")]
    public class ConfigDriverSmpp : ConfigDriver
    {
        [DataMember]
        [ConfigName("Host")]
        public string Host;

        [DataMember]
        [ConfigName("Port")]
        public int Port;

        [DataMember]
        [ConfigName("SystemID")]
        public string SystemId;

        [DataMember]
        [ConfigName("Password")]
        public string Password;

        [DataMember]
        [ConfigName("SystemType")]
        public string SystemType;

        /// <summary>
        /// Several fields are shorter than their keys: SMPPVersion maps to Version and
        /// TransportMode to Mode.
        /// </summary>
        [DataMember]
        [ConfigName("SMPPVersion")]
        public SmppVersion Version;

        [DataMember]
        [ConfigName("TransportMode")]
        public TransportMode Mode;

        /// <summary>
        /// Source and destination each get their own Ton and Npi pair; DestTON and DestNPI map to
        /// DestinationTon and DestinationNpi.
        /// </summary>
        [DataMember]
        [ConfigName("SourceTON")]
        public Ton SourceTon;

        [DataMember]
        [ConfigName("SourceNPI")]
        public Npi SourceNpi;

        [DataMember]
        [ConfigName("DestTON")]
        public Ton DestinationTon;

        [DataMember]
        [ConfigName("DestNPI")]
        public Npi DestinationNpi;

        [DataMember]
        [ConfigName("BindToHostIP")]
        public string BindToHostIP;

        /// <summary>
        /// An int, so an unset local port reads as 0.
        /// </summary>
        [DataMember]
        [ConfigName("BindToPort")]
        public int BindToPort;

        [DataMember]
        [ConfigName("UseSSL")]
        public bool UseSsl;

        [DataMember]
        [ConfigName("MessageIdFormat")]
        public MessageIdFormatType MessageIdFormat;
    }
}
