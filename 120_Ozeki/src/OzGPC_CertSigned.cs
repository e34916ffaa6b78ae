namespace Ozeki
{
    /// <summary>
    /// Form that creates a certificate signed by a certificate authority of the certificate manager.
    /// </summary>
    public class OzGPC_CertSigned : OzGPC_CertCA
    {
        public OzGPC_CertSigned()
            : base(new OzCertificateSigned(), "Create and sign certificate",
                "Select a certificate authority and enter the details of the new certificate. The certificate authority signs it.")
        {
        }
    }
}
