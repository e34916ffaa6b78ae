/*
 * Carries the O2 M2M connection settings as public fields; each one is marked DataMember for data
 * contract serialization and tagged with the ConfigName key it is stored under, so a field can be
 * renamed without changing that key.
 */
using System.Runtime.Serialization;

namespace CyvaRix.Config.Driver
{
    /// <summary>
    /// Settings of the O2 M2M connection ("O2M2M"); the keys are the ones its driver reads.
    /// </summary>
    [DataContract(Namespace = "http://www.sms-gateway.example")]
    public class ConfigDriverO2M2M : ConfigDriver
    {
        [DataMember]
        [ConfigName("URLSender")]
        public string SenderUrl;

        [DataMember]
        [ConfigName("URLReceiver")]
        public string ReceiverUrl;

        [DataMember]
        [ConfigName("URLConfirm")]
        public string ConfirmUrl;

        [DataMember]
        [ConfigName("CertPath")]
        public string CertPath;

        /// <summary>
        /// The key reads PasswordCert while the field is CertPassword, so search by key, not by
        /// field name.
        /// </summary>
        [DataMember]
        [ConfigName("PasswordCert")]
        public string CertPassword;

        [DataMember]
        [ConfigName("Username")]
        public string Username;

        [DataMember]
        [ConfigName("PasswordUser")]
        public string Password;

        [DataMember]
        [ConfigName("Authmethod")]
        public string AuthMethod;

        /// <summary>
        /// Each certificate check has its own flag; a bool left unset stays false.
        /// </summary>
        [DataMember]
        [ConfigName("AcceptInvalidCertCN")]
        public bool AcceptInvalidCertCN;

        [DataMember]
        [ConfigName("AcceptInvalidCertCA")]
        public bool AcceptInvalidCertCA;

        [DataMember]
        [ConfigName("AcceptInvalidCertDate")]
        public bool AcceptInvalidCertDate;

        /// <summary>
        /// The key spells ID in capitals, the field spells Id.
        /// </summary>
        [DataMember]
        [ConfigName("CheckUniqueFromID")]
        public bool CheckUniqueFromId;

        [DataMember]
        [ConfigName("UseAggregation")]
        public bool UseAggregation;

        [DataMember]
        [ConfigName("ReportLevel")]
        public string ReportLevel;
    }
}
