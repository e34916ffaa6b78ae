/*
 * Serializable HTTPS client settings that are shown on the Advanced tab of a generated form. They
 * cover certificate acceptance, the SSL/TLS protocol version and an optional client certificate
 * with its password. The constructor makes TLS 1.2 the default protocol version.
 */
using System.Runtime.Serialization;

namespace Ozeki;

[Serializable]
[DataContract(Name = "OzConf_HttpsClient", Namespace = "Ozeki")]
public class OzConf_HttpsClient
{
    /// <summary>
    /// These names are shared by several form attributes, so the fields that use the same value end
    /// up in the same tab page and group box.
    /// </summary>
    private const string TABPAGE_ADVANCED = "Advanced";
    private const string GROUPBOX_HTTPS = "HTTPS security";
    private const string GROUPBOX_CLIENT_CERTIFICATE = "Client certificate";

    /// <summary>
    /// When false, certificate validation is left to the default policy described in the popup
    /// text.
    /// </summary>
    [DataMember]
    [OzA_Form("SSLAcceptAllCertificates", Label = "", LabelPosition = OzA.LabelPosition.Before, After = "Accept all certificates", Description = "If you use secure HTTP (HTTPS), to access the HTTP server, you may configure how HTTPS requests should be handled", Popup = @"The default policy is the system policy, that is usally setup to only accept certificates issued by an authorized certificate authorities.", TabPage = TABPAGE_ADVANCED, GroupBox = GROUPBOX_HTTPS, GroupBoxHidden = true)]
    public bool SSLAcceptAllCertificates { get; set; }

    [DataMember]
    [OzA_Form("SSLVersion", Label = "SSL version", TabPage = TABPAGE_ADVANCED, GroupBox = GROUPBOX_HTTPS, Popup = "If unsure, select Default")]
    public OzSslProtocolVersion SSLVersion { get; set; }

    /// <summary>
    /// Holds a path to an uploaded .pfx or .p12 file. A null value means no client certificate is
    /// configured.
    /// </summary>
    [DataMember]
    [OzA_Form("Certificate", Label = "Certificate (.pfx or .p12)", Description = "Optionally you may upload an SSL certificate in pfx format.", Type = typeof(OzGPC_UploaderCertificate), LabelPosition = OzA.LabelPosition.Before, GroupBox = GROUPBOX_CLIENT_CERTIFICATE, TabPage = TABPAGE_ADVANCED, GroupBoxHidden = true)]
    public string? CertificatePath { get; set; }

    /// <summary>
    /// This is only relevant when CertificatePath is set. It may stay null for certificates that
    /// have no password.
    /// </summary>
    [DataMember]
    [OzA_Form("CertPass", Label = "Password", After = "(optional)", Popup = "If your certificate is protected by a password, please provide the password here.", Type = typeof(OzGPC_PasswordBox), GroupBox = GROUPBOX_CLIENT_CERTIFICATE, TabPage = TABPAGE_ADVANCED, GroupBoxHidden = true)]
    public string? CertificatePassword { get; set; }

    /// <summary>
    /// A fresh instance starts with TLS 1.2, with certificate acceptance off and no client
    /// certificate.
    /// </summary>
    public OzConf_HttpsClient()
    {
        SSLVersion = OzSslProtocolVersion.Tls12;
    }
}
