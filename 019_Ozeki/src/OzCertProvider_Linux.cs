/*
 * Creates, reads and exports X.509 certificates on Linux through Mono.Security's PKCS#12 support.
 * MonoGeneratePfxFile is the shared builder: it packs the certificate, plus its private key when
 * that key is an RSACryptoServiceProvider, into a PKCS#12 blob. CreateCert, Pfx export and
 * ExportCertToBytes all use it. Reading takes the first certificate of a container and attaches
 * the first key through OzCertGenerator.SetPrivateKey.
 */
using Mono.Security;
using Mono.Security.Cryptography;
using Mono.Security.X509;
using System;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Text;

namespace Ozeki
{
    public class OzCertProvider_Linux : OzCertProvider
    {
        public static void TakeOver()
        {
            SetInstance(new OzCertProvider_Linux());
        }

        public override X509Certificate2 CreateCert(X509Certificate2 cert)
        {
            // Only the raw bytes of the round-tripped certificate are kept, so the original
            // private key is attached separately on the next line.
            X509Certificate2 X509Cert_temp = new X509Certificate2(new PKCS12(MonoGeneratePfxFile(cert)).Certificates[0].RawData);
            OzCertGenerator.SetPrivateKey(X509Cert_temp, cert.PrivateKey);
            return X509Cert_temp;
        }

        public override X509Certificate2 ReadCertFromFile(string path, string password = "")
        {
            PKCS12 pkcs12 = null;
            try
            {
                // A wrong password or an unreadable file throws here. The exception is swallowed
                // and pkcs12 stays null, so the fallback below runs.
                pkcs12 = PKCS12.LoadFromFile(path, password);
            }
            catch { }

            if (pkcs12 == null)
            {
                try
                {
                    // The overload without a password is tried only when none or an empty one was
                    // given. A non-empty wrong password is not retried.
                    if (String.IsNullOrEmpty(password))
                    {
                        pkcs12 = PKCS12.LoadFromFile(path);
                    }
                }
                catch { }
            }

            if (pkcs12 == null || pkcs12.Certificates.Count == 0)
            {
                return null;
            }

            X509Certificate2 X509Cert_temp = new X509Certificate2(pkcs12.Certificates[0].RawData);

            // With no key bags the certificate gets a null key. A key that is not RSA also becomes
            // null through the as-cast.
            OzCertGenerator.SetPrivateKey(X509Cert_temp, (pkcs12.Keys.Count > 0 ? pkcs12.Keys[0] as RSA : null));
            return X509Cert_temp;
        }

        public override void ExportCert(X509Certificate2 cert, string path, X509ContentType contentType = X509ContentType.Pfx, string password = "")
        {
            switch (contentType)
            {
                case X509ContentType.Cert:
                    OzCertIO.SaveCertToFile(ExportToPEM(cert), path);
                    break;
                case X509ContentType.Pfx:
                    OzCertIO.SaveCertToFile(MonoGeneratePfxFile(cert, password), path);
                    break;
                default:
                    OzCertIO.SaveCertToFile(cert.Export(contentType, password), path);
                    break;
            }
        }

        static byte[] ExportToPEM(X509Certificate2 cert)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("-----BEGIN CERTIFICATE-----");
            builder.AppendLine(Convert.ToBase64String(cert.Export(X509ContentType.Cert), Base64FormattingOptions.InsertLineBreaks));
            builder.AppendLine("-----END CERTIFICATE-----");
            return Encoding.UTF8.GetBytes(builder.ToString());
        }

        static byte[] MonoGeneratePfxFile(X509Certificate2 cert, string password = null)
        {
            // An empty password is normalised to null before it is set on the container, so "" and
            // null are treated alike.
            if (password == "")
            {
                password = null;
            }
            RSA rsa = null;
            RSACryptoServiceProvider rsaCryptoServiceProvider = cert.PrivateKey as RSACryptoServiceProvider;

            // The key is copied only when the private key is an RSACryptoServiceProvider. For any
            // other key type rsa stays null and the blob holds the certificate alone.
            if (rsaCryptoServiceProvider != null)
            {
                rsa = cert.PublicKey.Key as RSACryptoServiceProvider;
                RSAParameters exportParameters = rsaCryptoServiceProvider.ExportParameters(true);
                rsa.ImportParameters(exportParameters);
            }

            PKCS12 pkcs12 = new PKCS12 { Password = password };
            ArrayList list = new ArrayList { new byte[] { 1, 0, 0, 0 } };
            // The same local-key-id table is attached to both the certificate and the key bag,
            // which links the two entries inside the container.
            Hashtable hashtable = new Hashtable(1)
            {
                {
                    PKCS9.localKeyId,
                    list
                }
            };
            X509Certificate certificate = new X509Certificate(cert.Export(X509ContentType.Cert));
            pkcs12.AddCertificate(certificate, hashtable);
            if (rsa != null)
            {
                pkcs12.AddPkcs8ShroudedKeyBag(rsa, hashtable);
            }
            return pkcs12.GetBytes();
        }


        public override X509Certificate2 ReadCertFromBytes(byte[] bytes, string password = "")
        {
            // Only the certificate is read here. Unlike ReadCertFromFile, no private key is
            // attached, and an empty container makes the indexer throw.
            return new X509Certificate2(new PKCS12(bytes, password).Certificates[0].RawData);
        }

        public override byte[] ExportCertToBytes(X509Certificate2 cert, string password = "")
        {
            return MonoGeneratePfxFile(cert, password);
        }
    }
}
