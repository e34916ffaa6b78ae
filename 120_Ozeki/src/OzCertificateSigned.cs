/*
 * Makes the certificate creation step sign a missing certificate with the chosen certificate
 * authority instead of self-signing it. Loading an existing file is unchanged and comes from the
 * base GenerateX509.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
    /// <summary>
    /// A certificate signed by one of the certificate authorities of the certificate manager.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzCertificateSigned", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Signed certificate", ShortName = "Signed")]
    [OzA_FormHeader(DescriptionLabel = "Please select the certificate authority and provide the details of your certificate.")]
    [OzA_Icon("OzCertificateConfig_SelfSigned_TypeIcon.svg", Mini16x16 = "OzCertificateConfig_SelfSigned_Mini.png")]
    public class OzCertificateSigned : OzCertificateEdited
    {
        /// <summary>
        /// A DataMember, so the issuer's settings, file path and password are serialized with this
        /// certificate. The NotEmpty validator makes the form require it.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Issuer", Type = typeof(OzGPC_ComboBoxCertificates), InitParameters = new object[] { false, true, null }, Label = "Certificate authority", TabPage = "General", GroupBox = "Certificate settings", Order = 0)]
        public OzCertificate Issuer { get; set; }

        /// <summary>
        /// Signed by the issuer; self-signed when no issuer is set.
        /// </summary>
        protected override X509Certificate2 CreateX509(OzCertificateKeyStorageMode keyStorageMode)
        {
            if (Issuer == null)
                return base.CreateX509(keyStorageMode);

            // Reading Issuer.X509Cert may first load, or create and save, the issuer's own
            // certificate file.
            return OzCertGenerator.GenerateSignedCert(this, Issuer.X509Cert, PrivateKeyOption.Include, keyStorageMode);
        }
    }
}
