/*
 * Declares three driver settings classes, each derived from ConfigDriver and made only of public
 * fields. DataContract and DataMember put every field into the WCF data contract, so these objects
 * can pass through DriverConfig and DriverGetConfig as a ConfigDriver. Each field also carries a
 * ConfigName attribute with its own key string, which often differs from the field name.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CyvaRix.Config.Types;

namespace CyvaRix.Config.Driver
{
    /// <summary>
    /// The same contract namespace string appears on all three classes and on IWebserviceAPI.
    /// </summary>
    [DataContract(Namespace = "http://www.sms-gateway.example")]
    public class ConfigDriverVip : ConfigDriver
    {
        [DataMember]
        [ConfigName("UsernameHTTP")]
        public string HttpUsername;

        [DataMember]
        [ConfigName("PasswordHTTP")]
        public string HttpPassword;

        [DataMember]
        [ConfigName("SubmitURL")]
        public string SubmitUrl;

        [DataMember]
        [ConfigName("ReceiveURL")]
        public string ReceiveUrl;

        /// <summary>
        /// UsePolling is a string, unlike the bool AccRegistrationRequired, so which text values
        /// count as on is left to the code that reads it.
        /// </summary>
        [DataMember]
        [ConfigName("usePolling")]
        public string UsePolling;

        /// <summary>
        /// PollingInterval and MaxMessageAge have no unit in this code, and the serializer leaves
        /// them at 0 when they are absent from the payload.
        /// </summary>
        [DataMember]
        [ConfigName("PollingInterval")]
        public int PollingInterval;

        [DataMember]
        [ConfigName("maxMessageAge")]
        public int MaxMessageAge;
    }

    [DataContract(Namespace = "http://www.sms-gateway.example")]
    public class ConfigDriverVoip : ConfigDriver
    {
        /// <summary>
        /// Connection holds a VoIPConnection, Ata or SipPbx; Ata is 0, so an unset connection reads
        /// as Ata.
        /// </summary>
        [DataMember]
        [ConfigName("Connection")]
        public VoIPConnection Connection;

        [DataMember]
        [ConfigName("tbAtaAddress")]
        public string AtaAddress;

        [DataMember]
        [ConfigName("tbAtaPort")]
        public int AtaPort;

        [DataMember]
        [ConfigName("tbAccUserId")]
        public string AccUserId;

        [DataMember]
        [ConfigName("tbAccDisplayName")]
        public string AccDisplayName;

        [DataMember]
        [ConfigName("tbAccDomainServer")]
        public string AccDomainServer;

        [DataMember]
        [ConfigName("tbAccRegisterName")]
        public string AccRegisterName;

        [DataMember]
        [ConfigName("tbAccRegisterPassword")]
        public string AccRegisterPassword;

        [DataMember]
        [ConfigName("cbAccRegistrationRequired")]
        public bool AccRegistrationRequired;

        [DataMember]
        [ConfigName("tbAdvLocalIP")]
        public string LocalIp;

        [DataMember]
        [ConfigName("tbAdvLocalSipPort")]
        public int LocalSipPort;

        /// <summary>
        /// LocalPortMin and LocalPortMax are plain ints, so keeping Min at or below Max and inside
        /// 0 to 65535 falls to their users.
        /// </summary>
        [DataMember]
        [ConfigName("tbAdvLocalPortMin")]
        public int LocalPortMin;

        [DataMember]
        [ConfigName("tbAdvLocalPortMax")]
        public int LocalPortMax;

        [DataMember]
        [ConfigName("Nattype")]
        public NatType NATType;

        [DataMember]
        [ConfigName("STUNServer")]
        public string STUNServer;

        [DataMember]
        [ConfigName("STUNUsername")]
        public string STUNUsername;

        [DataMember]
        [ConfigName("STUNPassword")]
        public string STUNPassword;
    }

    [DataContract(Namespace = "http://www.sms-gateway.example")]
    public class ConfigDriverMadarWs : ConfigDriver
    {
        [DataMember]
        [ConfigName("TargetURL")]
        public string TargetUrl;

        [DataMember]
        [ConfigName("Username")]
        public string Username;

        [DataMember]
        [ConfigName("Password")]
        public string Password;
    }
}
