/*
 * Holds the EGG connection's settings as a data contract. Each public field is serialized under
 * its own name, while ConfigName gives the key the driver uses, so renaming a field breaks
 * previously saved data and changing a key breaks the driver mapping; the contract namespace must
 * stay as it is for the same reason.
 */
using System.Runtime.Serialization;
using CyvaRix.Config.Types;

namespace CyvaRix.Config.Driver
{
    /// <summary>
    /// Settings of the EGG connection ("EGG"); the keys are the ones its driver reads.
    /// </summary>
    [DataContract(Namespace = "http://www.sms-gateway.example")]
    public class ConfigDriverEgg : ConfigDriver
    {
        [DataMember]
        [ConfigName("tbProviderUrl")]
        public string ProviderUrl;

        [DataMember]
        [ConfigName("tbCallbackUrl")]
        public string CallbackUrl;

        [DataMember]
        [ConfigName("tbAccount")]
        public string Account;

        [DataMember]
        [ConfigName("tbKey")]
        public string Key;

        /// <summary>
        /// An enum field missing from saved data comes back as its zero member.
        /// </summary>
        [DataMember]
        [ConfigName("gbRequestMethod")]
        public WebRequestMethod RequestMethod;

        /// <summary>
        /// Keys use prefixes and abbreviations the field names lack, e.g. UseAuth is stored under
        /// cbAuth and CertPassword under tbCertPass, so copy them exactly.
        /// </summary>
        [DataMember]
        [ConfigName("cbAuth")]
        public bool UseAuth;

        [DataMember]
        [ConfigName("cbAuthMethod")]
        public WebAuthMethod AuthMethod;

        [DataMember]
        [ConfigName("tbAuthUsername")]
        public string AuthUsername;

        [DataMember]
        [ConfigName("tbAuthPassword")]
        public string AuthPassword;

        [DataMember]
        [ConfigName("cbProxy")]
        public bool UseProxy;

        [DataMember]
        [ConfigName("tbProxyHost")]
        public string ProxyHost;

        [DataMember]
        [ConfigName("tbProxyUsername")]
        public string ProxyUsername;

        [DataMember]
        [ConfigName("tbProxyPassword")]
        public string ProxyPassword;

        [DataMember]
        [ConfigName("cbCert")]
        public bool UseCert;

        [DataMember]
        [ConfigName("tbCertFile")]
        public string CertFile;

        [DataMember]
        [ConfigName("tbCertPass")]
        public string CertPassword;
    }
}
