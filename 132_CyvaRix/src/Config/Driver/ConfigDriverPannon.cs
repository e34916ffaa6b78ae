/*
 * Carries the Pannon web service settings as public fields marked for data contract serialization,
 * each tagged with its ConfigName key; the request method, HTTP authorization method and newline
 * handling are typed by enums from CyvaRix.Config.Types rather than free text.
 */
using System.Runtime.Serialization;
using CyvaRix.Config.Types;

namespace CyvaRix.Config.Driver
{
    /// <summary>
    /// Settings of the Pannon web service connection ("PANNON"); the keys are the ones its driver reads.
    /// The newline handling of the CIMD2 settings applies to this operator too.
    /// </summary>
    [DataContract(Namespace = "http://www.sms-gateway.example")]
    public class ConfigDriverPannon : ConfigDriver
    {
        [DataMember]
        [ConfigName("WSHost")]
        public string WsHost;

        [DataMember]
        [ConfigName("WSUserName")]
        public string WsUserName;

        [DataMember]
        [ConfigName("Password")]
        public string Password;

        [DataMember]
        [ConfigName("WSURL")]
        public string WsUrl;

        [DataMember]
        [ConfigName("WSCERT")]
        public string WsCert;

        /// <summary>
        /// The key PASSWORD_CERT uses a different spelling style from the field WsCertPassword.
        /// </summary>
        [DataMember]
        [ConfigName("PASSWORD_CERT")]
        public string WsCertPassword;

        [DataMember]
        [ConfigName("RequestMethod")]
        public WebRequestMethod RequestMethod;

        /// <summary>
        /// Proxy host, port, user and password are four independent keys.
        /// </summary>
        [DataMember]
        [ConfigName("Proxy")]
        public string Proxy;

        /// <summary>
        /// An int, so an unset port reads as 0.
        /// </summary>
        [DataMember]
        [ConfigName("ProxyPort")]
        public int ProxyPort;

        [DataMember]
        [ConfigName("ProxyUser")]
        public string ProxyUser;

        [DataMember]
        [ConfigName("ProxyPassword")]
        public string ProxyPassword;

        [DataMember]
        [ConfigName("HTTPAuthorizationMethod")]
        public WebAuthMethod HttpAuthorizationMethod;

        [DataMember]
        [ConfigName("HTTPAuthorizationUser")]
        public string HttpAuthorizationUser;

        [DataMember]
        [ConfigName("HTTPAuthorizationPassword")]
        public string HttpAuthorizationPassword;

        [DataMember]
        [ConfigName("UserAgent")]
        public string UserAgent;

        /// <summary>
        /// UseCert and CertFile sit beside WsCert and WsCertPassword; they are separate fields
        /// under separate keys.
        /// </summary>
        [DataMember]
        [ConfigName("UseCert")]
        public bool UseCert;

        [DataMember]
        [ConfigName("CertFile")]
        public string CertFile;

        /// <summary>
        /// Same NewLineReplaceMethod type as the UCP settings, so both operators choose from one
        /// set of values.
        /// </summary>
        [DataMember]
        [ConfigName("NewLineReplacement")]
        public NewLineReplaceMethod NewLineReplacement;
    }
}
