/*
 * Carries the UCP/EMI connection settings as public fields marked for data contract serialization,
 * each tagged with its ConfigName key.
 */
using System.Runtime.Serialization;
using CyvaRix.Config.Types;

namespace CyvaRix.Config.Driver
{
    /// <summary>
    /// Settings of the UCP/EMI connection ("UCP").
    /// </summary>
    [DataContract(Namespace = "http://www.sms-gateway.example")]
    public class ConfigDriverUcp : ConfigDriver
    {
        [DataMember]
        [ConfigName("Host")]
        public string Host;

        [DataMember]
        [ConfigName("Port")]
        public int Port;

        [DataMember]
        [ConfigName("User")]
        public string User;

        [DataMember]
        [ConfigName("Password")]
        public string Password;

        [DataMember]
        [ConfigName("BindToHostIP")]
        public string BindToHostIP;

        /// <summary>
        /// BindToHostIP and BindToPort use the same key names as the SMPP settings; BindToPort is
        /// an int, 0 when unset.
        /// </summary>
        [DataMember]
        [ConfigName("BindToPort")]
        public int BindToPort;

        /// <summary>
        /// The key SMTIdentification maps to the shorter field Identification, typed by the
        /// SmtIdentification enum.
        /// </summary>
        [DataMember]
        [ConfigName("SMTIdentification")]
        public SmtIdentification Identification;

        [DataMember]
        [ConfigName("AdC")]
        public string AdC;

        [DataMember]
        [ConfigName("OAdC")]
        public string OAdC;

        /// <summary>
        /// Same NewLineReplaceMethod type as the Pannon settings.
        /// </summary>
        [DataMember]
        [ConfigName("NewLineReplacement")]
        public NewLineReplaceMethod NewLineReplacement;
    }
}
