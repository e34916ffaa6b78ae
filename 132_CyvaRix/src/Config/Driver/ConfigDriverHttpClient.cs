/*
 * Holds the HTTP client connection's settings as a data contract whose fields serialize under
 * their own names, each tied by ConfigName to the key its driver reads. Keys follow several
 * spellings (plain, cb-prefixed, lower camel case), so a field's key cannot be derived from its
 * name; change either only together with the saved data or the driver.
 */
using System.Runtime.Serialization;
using CyvaRix.Config.Types;

namespace CyvaRix.Config.Driver
{
    /// <summary>
    /// Settings of the HTTP client connection ("HTTPCLIENT"); the keys are the ones its driver reads.
    /// </summary>
    [DataContract(Namespace = "http://www.sms-gateway.example")]
    public class ConfigDriverHttpClient : ConfigDriver
    {
        [DataMember]
        [ConfigName("TargetURL")]
        public string TargetUrl;

        [DataMember]
        [ConfigName("TargetURLBIN")]
        public string TargetUrlBin;

        [DataMember]
        [ConfigName("RequestMethod")]
        public WebRequestMethod RequestMethod;

        [DataMember]
        [ConfigName("PostDataContentType")]
        public string PostDataContentType;

        [DataMember]
        [ConfigName("Proxy")]
        public string Proxy;

        /// <summary>
        /// Numeric fields missing from saved data read as zero, so ProxyPort and PollInterval are 0
        /// unless set.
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

        /// <summary>
        /// These keys keep the upper-case HTTP prefix, while the fields use Http.
        /// </summary>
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

        [DataMember]
        [ConfigName("RespSuccess")]
        public string RespSuccess;

        [DataMember]
        [ConfigName("RespFailed")]
        public string RespFailed;

        [DataMember]
        [ConfigName("PollInterval")]
        public int PollInterval;

        [DataMember]
        [ConfigName("EncodingCharset")]
        public string EncodingCharset;

        /// <summary>
        /// The cb-prefixed keys here mostly belong to flags, but SslProtocols below is a string
        /// kept under cbSslProtocols.
        /// </summary>
        [DataMember]
        [ConfigName("cbTextAsBin")]
        public bool TextAsBin;

        [DataMember]
        [ConfigName("cbMultipartAsBin")]
        public bool MultipartAsBin;

        [DataMember]
        [ConfigName("cbUnicodeAsBin")]
        public bool UnicodeAsBin;

        [DataMember]
        [ConfigName("cbSegment")]
        public bool Segment;

        [DataMember]
        [ConfigName("UseCert")]
        public bool UseCert;

        /// <summary>
        /// Key capitalisation differs from the field: noURLEncoding for NoUrlEncoding,
        /// useXMLEncoding for UseXmlEncoding.
        /// </summary>
        [DataMember]
        [ConfigName("noURLEncoding")]
        public bool NoUrlEncoding;

        [DataMember]
        [ConfigName("useXMLEncoding")]
        public bool UseXmlEncoding;

        [DataMember]
        [ConfigName("CertFile")]
        public string CertFile;

        /// <summary>
        /// CertPassword is stored under PasswordCert, the reverse word order of its field name.
        /// </summary>
        [DataMember]
        [ConfigName("PasswordCert")]
        public string CertPassword;

        [DataMember]
        [ConfigName("cbSslProtocols")]
        public string SslProtocols;

        [DataMember]
        [ConfigName("cbUseHTTP10")]
        public bool UseHttp10;

        /// <summary>
        /// An enum field absent from saved data reads as its zero member.
        /// </summary>
        [DataMember]
        [ConfigName("MessageIdFormat")]
        public MessageIdFormatType MessageIdFormat;
    }
}
