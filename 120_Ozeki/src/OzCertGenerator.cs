/*
 * Builds X.509 certificates with BouncyCastle and returns them as .NET X509Certificate2 objects.
 * Both public methods call generate. It makes a fresh RSA key pair, builds the subject name from
 * the configuration and picks the signer: either the new key itself, or the issuer's private key
 * and subject name. It then sets serial, validity and public key, adds the extensions and signs
 * with SHA-256 and RSA. Without a private key the DER encoding is loaded directly. With one,
 * certificate and key are packed into an in-memory PKCS#12 store and loaded from there with the
 * requested key storage flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using BcX509Certificate = Org.BouncyCastle.X509.X509Certificate;
using X509V3CertificateGenerator = Org.BouncyCastle.X509.X509V3CertificateGenerator;

namespace Ozeki
{
    /// <summary>
    /// Creates certificates (RSA 2048, SHA-256) from the subject, validity, alternative names and
    /// usage of a certificate configuration.
    /// </summary>
    public static class OzCertGenerator
    {
        /// <summary>
        /// Bit length of every generated RSA key, CA certificates included.
        /// </summary>
        private const int KeySize = 2048;

        /// <summary>
        /// A certificate signed with its own key.
        /// </summary>
        public static X509Certificate2 GenerateSelfSignedCert(OzCertificate config, PrivateKeyOption privateKeyOption,
            OzCertificateKeyStorageMode keyStorageMode = OzCertificateKeyStorageMode.NonPersistent)
        {
            // With no issuer, the subject is also the issuer name and the new key signs the
            // certificate.
            return generate(config, null, privateKeyOption, keyStorageMode);
        }

        /// <summary>
        /// A certificate signed with the private key of the issuer certificate (a CA).
        /// </summary>
        public static X509Certificate2 GenerateSignedCert(OzCertificate config, X509Certificate2 issuer, PrivateKeyOption privateKeyOption,
            OzCertificateKeyStorageMode keyStorageMode = OzCertificateKeyStorageMode.NonPersistent)
        {
            // generate reads the issuer's RSA private key to sign and uses the issuer's subject as
            // the issuer name.
            return generate(config, issuer, privateKeyOption, keyStorageMode);
        }

        private static X509Certificate2 generate(OzCertificate config, X509Certificate2 issuer, PrivateKeyOption privateKeyOption,
            OzCertificateKeyStorageMode keyStorageMode)
        {
            // This one SecureRandom serves key generation, the serial number, signing and the
            // PKCS#12 password.
            var random = new SecureRandom();
            var keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(random, KeySize));
            AsymmetricCipherKeyPair keyPair = keyGenerator.GenerateKeyPair();

            X509Name subject = createName(config);
            X509Name issuerName = subject;
            AsymmetricKeyParameter signingKey = keyPair.Private;
            if (issuer != null)
            {
                // The issuer name is copied from the issuer certificate's subject so that chain
                // building can match the two.
                issuerName = DotNetUtilities.FromX509Certificate(issuer).SubjectDN;
                signingKey = DotNetUtilities.GetRsaKeyPair(issuer.GetRSAPrivateKey()).Private;
            }

            var generator = new X509V3CertificateGenerator();
            // The serial is a random positive number from 1 to long.MaxValue, so it fits in 63
            // bits.
            generator.SetSerialNumber(BigIntegers.CreateRandomInRange(BigInteger.One, BigInteger.ValueOf(long.MaxValue), random));
            generator.SetIssuerDN(issuerName);
            generator.SetSubjectDN(subject);
            // Validity times are converted to UTC; a local 10:00 at UTC+2 is stored as 08:00 UTC.
            generator.SetNotBefore(config.ValidFrom.ToUniversalTime());
            generator.SetNotAfter(config.ValidTo.ToUniversalTime());
            generator.SetPublicKey(keyPair.Public);
            addExtensions(generator, config);

            BcX509Certificate certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", signingKey, random));

            // With Exclude, the returned certificate has no private key attached and the new key
            // pair is dropped.
            if (privateKeyOption == PrivateKeyOption.Exclude)
                return X509CertificateLoader.LoadCertificate(certificate.GetEncoded());

            return toX509Certificate2(certificate, keyPair.Private, random, keyStorageMode);
        }

        private static X509Name createName(OzCertificate config)
        {
            // The two lists run in parallel, so each OID sits at the same index as its value, in
            // the order added.
            var oids = new List<DerObjectIdentifier>();
            var values = new List<string>();
            void add(DerObjectIdentifier oid, string value)
            {
                // Blank fields are left out of the name instead of being written as empty
                // attributes, and kept values are trimmed.
                if (string.IsNullOrWhiteSpace(value))
                    return;
                oids.Add(oid);
                values.Add(value.Trim());
            }

            // When CN is blank, the common name falls back to the configuration's Name.
            add(X509Name.CN, string.IsNullOrWhiteSpace(config.CN) ? config.Name : config.CN);
            add(X509Name.OU, config.OU);
            add(X509Name.O, config.O);
            add(X509Name.L, config.L);
            add(X509Name.ST, config.S);
            add(X509Name.C, config.C);
            add(X509Name.EmailAddress, config.E);
            return new X509Name(oids, values);
        }

        private static void addExtensions(X509V3CertificateGenerator generator, OzCertificate config)
        {
            // A CA gets a critical BasicConstraints extension with cA set and no path length
            // limit.
            if (config.IsCertificateAuthority)
                generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));

            if (config.UsageFlags != null)
            {
                KeyUsage keyUsage = config.UsageFlags.ParseToKeyUsage();
                // KeyUsage is written, as critical, only when at least one usage bit is set.
                // Extended key usage is written, as non-critical, only when parsing returns a
                // value.
                if (keyUsage.IntValue != 0)
                    generator.AddExtension(X509Extensions.KeyUsage, true, keyUsage);

                ExtendedKeyUsage extendedKeyUsage = config.UsageFlags.ParseToExtendedKeyUsage();
                if (extendedKeyUsage != null)
                    generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, extendedKeyUsage);
            }

            var names = new List<GeneralName>();
            foreach (var line in (config.SAN ?? string.Empty).Split(new[] { '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var name = line.Trim();
                // Entries made only of spaces are empty after trimming and are skipped.
                if (name.Length == 0)
                    continue;
                names.Add(IPAddress.TryParse(name, out _)
                    ? new GeneralName(GeneralName.IPAddress, name)
                    : new GeneralName(GeneralName.DnsName, name));
            }
            // No SubjectAlternativeName extension is added when there are no names.
            if (names.Count > 0)
                generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(names.ToArray()));
        }

        /// <summary>
        /// Joins the certificate and its private key through a PKCS#12 container.
        /// </summary>
        private static X509Certificate2 toX509Certificate2(BcX509Certificate certificate, AsymmetricKeyParameter privateKey,
            SecureRandom random, OzCertificateKeyStorageMode keyStorageMode)
        {
            // The alias only has to match between the key entry and this store; it is not read
            // back.
            const string alias = "certificate";
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry(alias, new AsymmetricKeyEntry(privateKey), new[] { new X509CertificateEntry(certificate) });

            // A random password protects the PKCS#12 bytes only between Save and LoadPkcs12 inside
            // this method.
            var password = Convert.ToBase64String(random.GenerateSeed(16));
            using (var stream = new MemoryStream())
            {
                store.Save(stream, password.ToCharArray(), random);
                // The storage mode enum is cast directly, so its values are used as
                // X509KeyStorageFlags.
                return X509CertificateLoader.LoadPkcs12(stream.ToArray(), password, (X509KeyStorageFlags)keyStorageMode);
            }
        }
    }
}
