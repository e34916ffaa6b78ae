using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A self-signed certificate authority: it can sign the certificates made as
    /// OzCertificateSigned. Clients trust them by installing its .cer file (CerRelativePath).
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzCertificateCA", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Certificate authority", ShortName = "CA")]
    [OzA_FormHeader(DescriptionLabel = "Please provide the details of your certificate authority.")]
    [OzA_Icon("OzCertificateConfig_SelfSigned_TypeIcon.svg", Mini16x16 = "OzCertificateConfig_SelfSigned_Mini.png")]
    public class OzCertificateCA : OzCertificateEdited
    {
        public OzCertificateCA()
        {
            IsCertificateAuthority = true;
            UsageFlags.KeyCertSign = true;
            UsageFlags.CrlSign = true;
        }
    }
}
