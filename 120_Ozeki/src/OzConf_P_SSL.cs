/*
 * Holds the persisted SSL settings shared by the client and server SSL configurations: protocol
 * version, local certificate and password, remote validation policy, and a certificate to validate
 * against. Form attributes place these settings on the Advanced tab in two group boxes, titled by
 * the GroupBox constants. When a remote certificate arrives, ChangeCertificate records its
 * thumbprint. If exporting is enabled, it also writes the certificate to a new .pfx file and
 * deletes the file exported before.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Runtime.Serialization;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
    [DataContract(Name = "OzConf_P_SSL", Namespace = "Ozeki")]
    public class OzConf_P_SSL : OzConf_P
    {
        /// <summary>
        /// Only this .NET enum value is serialized; SslVersion is a form-facing view over it. None
        /// leaves the choice of protocol to the operating system.
        /// </summary>
        [DataMember]
        public SslProtocols SslProtocolVersion = SslProtocols.None;

        [OzA_Form("SSLVersion", Label = "SSL version", Order = 100, Popup = "If unsure, select Default.", TabPage = "Advanced", GroupBox = GroupBox_SSL, GroupBoxHidden = true)]
        public OzSslProtocols SslVersion
        {
            // Each get converts from SslProtocolVersion and each set overwrites it, so the two
            // properties never disagree.
            get { return OzSslProtocolsEx.ToOzSslProtocol(SslProtocolVersion); }
            set { SslProtocolVersion = OzSslProtocolsEx.ToDotNetSslProtocol(value); }
        }

        [DataMember]
        [OzA_Form("Certificate", Label="Certificate (.pfx)", Description = "Optionally you may upload an SSL certificate in pfx format. This certificate will be sent to the remote party, to verify you. If you do not upload a certificate, a self signed certificate will be generated.",  Type = typeof(OzGPC_UploaderCertificate), LabelPosition = OzA.LabelPosition.Before_middle_left, Order=101, Popup="This field is optional. If an SSL connection is established, your system sends a certificate to the remote party, so he can check if it is truly you. You may setup the certificate to send by uploading it here. If you don't upload anything, a self signed certificate will be generated.", GroupBox=GroupBox_SSL, TabPage="Advanced", GroupBoxHidden=true)]
        public string CertificatePath { get; set;}

        /// <summary>
        /// This field has no DataMember, so a loaded configuration has it null until code assigns
        /// it, for example through the constructor that takes a certificate.
        /// </summary>
        public X509Certificate2 Certificate;
        [DataMember]
        [OzA_Form("CertPass", Label = "Password", After="(optional)", Popup = "If your certificate is protected by a password, please provide the password here.", Type = typeof(OzGPC_PasswordBox), Order = 102, GroupBox = GroupBox_SSL, TabPage = "Advanced", GroupBoxHidden=true)]
        public string CertificatePassword { get; set; }

        [DataMember]
        [OzA_Form("DoNotAcceptCertChange", Label = "", LabelPosition=OzA.LabelPosition.Before_middle_left, Order = 110, After = "Do not accept remote certificate change", TabPage = "Advanced", GroupBox = GroupBox_SSLValidation, Popup="When this option is checked and the remote certificate changes, the connection will be terminated.")]
        public bool DoNotAcceptCertChange { get; set; }

        [DataMember]
        [OzA_Form("ExportCert", Label = "", LabelPosition = OzA.LabelPosition.Before_middle_left, Order = 111, After = "Export received certificate", TabPage = "Advanced", GroupBox = GroupBox_SSLValidation, Popup="Check if you wish to download the certificate you have received.")]
        public bool ExportReceivedCert { get; set; }

        /// <summary>
        /// Path of the last exported remote certificate; it is emptied when export was off at the
        /// last ChangeCertificate call.
        /// </summary>
        [DataMember]
        public string ReceivedCertPath { get; set; }

        /// <summary>
        /// Thumbprint of the last non-null certificate passed to ChangeCertificate.
        /// </summary>
        [DataMember]
        public string ReceivedCertThumbPrint { get; set; }

        [DataMember]
        [OzA_Form("RemotePartyValidation", Label = "", LabelPosition = OzA.LabelPosition.Before_middle_left, Order = 102, GroupBox = GroupBox_SSLValidation, TabPage = "Advanced", GroupBoxHidden=true, Description = "Please select a remote party validation policy.", Popup="If you select System verified certificates, the certificates will be validated by your opreating system e.g. Windows (or Linux). Your operating system has a set of known certificate authorities, such as Verisign, Comodo, Symantec, etc. If they have issued the certificate it will be accepted.<BR><BR>If you select CA verified certificates, you must also upload a certificate for validation, for example a certificate containing the issuer's CA public key, or the certificate your remote party uses. In this case the uploaded cert will be used to verify the remote party, which gives better protecting than the built in OS (Windows or Linux) validation. ")]
        public OzSSLValidationEnum RemotePartyValidation { get; set; }

        [DataMember]
        [OzA_Form("AcceptableCert", Type = typeof(OzGPC_UploaderCertificate), TabPage = "Advanced", GroupBox = GroupBox_SSLValidation, GroupBoxHidden = true, LabelPosition = OzA.LabelPosition.Before_middle_left, Label = "Certificate for validation (.pfx)",  Description = "Optionally you may upload a certificate for validation", Popup="This field is optional. If an SSL connection is established, this certificate is used to check if the remote party is truly the one you expect.<BR><BR>You may upload the certificate of the CA that issued the remote party's cert. <BR><BR>You may also upload the certificate of the remote party.<BR><BR>This verification is great for preventing man in the middle attacks. It is enough for this certificate to include only the public key of the issuer. ", Order = 103)]
        public string AcceptableCert { get; set; }

        /// <summary>
        /// This property has neither DataMember nor a form attribute, so it is not kept across a
        /// save and load.
        /// </summary>
        public bool EnableSimplePassthrough { get; set; }

        /// <summary>
        /// These titles also serve as form group names, and GroupBox_SSL is the folder name for
        /// exported certificates.
        /// </summary>
        public const string GroupBox_SSL = "SSL";
        public const string GroupBox_SSLValidation = "SSL Validation";

        private const string Extension = ".pfx";

        public OzConf_P_SSL() : base("SSL") { }
        public OzConf_P_SSL(string name) : base(name) { }
        public OzConf_P_SSL(string name, X509Certificate2 cert) : base(name) { Certificate = cert; }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
            // Every configuration loaded from storage has exporting switched on, whatever value
            // was saved.
            if(createAction == OzCreateAction.Loaded)
            {
                ExportReceivedCert = true;
            }

        }

        /// <summary>
        /// Hides the inherited Name rather than overriding it, so code that holds an OzConf_P
        /// reference does not get this text.
        /// </summary>
        public String Name { get { return "SSL://"; } }

        /// <summary>
        /// A null certificate returns at once and leaves the thumbprint, path and exported file
        /// untouched.
        /// </summary>
        public void ChangeCertificate(X509Certificate2 cert)
        {
            if (cert == null)
                return;

            ReceivedCertThumbPrint = cert.Thumbprint;
            // The earlier export is removed on every non-null call, so the configuration tracks at
            // most one exported file.
            ZenbeNex.DeleteFile(ReceivedCertPath);

            if (!ExportReceivedCert)
            {
                ReceivedCertPath = String.Empty;
                return;
            }

            // Example: with DataDir D, the file becomes D/SSL/Exported/certificate_ followed by
            // the eight characters from RandomString(8), then .pfx.
            string certFileName = "certificate_" + CyneTraStrings.RandomString(8) + Extension;
            string fileName = Path.Combine(ZenbeNex.DataDir, GroupBox_SSL, "Exported", certFileName);
            // The certificate is exported as PFX with an empty password, so the file needs no
            // password to open.
            OzCertIO.SaveCertToFile(cert.Export(X509ContentType.Pfx, String.Empty), fileName);
            ReceivedCertPath = fileName;
        }
    }
}
