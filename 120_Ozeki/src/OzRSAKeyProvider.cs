/*
 * Generates RSA key pairs and returns them as DER bytes: a PKCS#8 PrivateKeyInfo for the private
 * key and an X.509 SubjectPublicKeyInfo for the public key. A process-wide instance is created
 * lazily and can be replaced through SetInstance, and GenerateRSAKeys is virtual so a replacement
 * can supply its own generation. On iOS and macOS the keys come from the BouncyCastle generator;
 * elsewhere they come from the .NET RSA implementation and are converted to BouncyCastle types.
 */
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Pkcs;


namespace Ozeki
{
    public class OzRSAKeyProvider
    {
        private static readonly object _sync = new object();
        private static OzRSAKeyProvider _instance;

        /// <summary>
        /// Replaces the shared instance that Instance returns, for example with a subclass that
        /// overrides GenerateRSAKeys.
        /// </summary>
        public static void SetInstance(OzRSAKeyProvider instance)
        {
            _instance = instance;
        }
        public static OzRSAKeyProvider Instance
        {
            get
            {
                if (null == _instance)
                {
                    lock (_sync)
                    {
                        if (null == _instance)
                        {
                            _instance = new OzRSAKeyProvider();
                        }
                    }
                }
                return _instance;
            }
        }
        public virtual void GenerateRSAKeys(int keysize, out byte[] privKey, out byte[] pubKey)
        {
            // The Apple helper either fills both outputs and returns true, or sets them to empty
            // arrays and returns false, in which case the .NET path below overwrites them.
            if (generateRSAKeysOnApple(keysize, out privKey, out pubKey))
                return;
            using (RSA rsa = RSA.Create(keysize))
            {
                var keyPair = DotNetUtilities.GetRsaKeyPair(rsa);
                var pki = PrivateKeyInfoFactory.CreatePrivateKeyInfo(keyPair.Private);
                privKey = pki.ToAsn1Object().GetDerEncoded();
                var spki = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(keyPair.Public);
                pubKey = spki.ToAsn1Object().GetDerEncoded();
            }
        }

        private bool generateRSAKeysOnApple(int keysize, out byte[] privKey, out byte[] pubKey)
        {
            if(!CyneTraWindows.IsRunningOniOS() && !CyneTraWindows.IsRunningOnMac())
            {
                privKey = new byte[0];
                pubKey = new byte[0];
                return false;
            }
            // keysize is the modulus length in bits, for example 2048, and the random source is
            // BouncyCastle's CryptoApiRandomGenerator.
            var keygenParam = new 
                KeyGenerationParameters(
                    new SecureRandom(
                            new global::Org.BouncyCastle.Crypto.Prng.
                                CryptoApiRandomGenerator()), 
                    keysize);
            Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator
                generator = new Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator();
            generator.Init(keygenParam);
            AsymmetricCipherKeyPair keys = generator.GenerateKeyPair();
            PrivateKeyInfo pki = PrivateKeyInfoFactory.CreatePrivateKeyInfo(keys.Private);
            privKey = pki.ToAsn1Object().GetDerEncoded();
            SubjectPublicKeyInfo spki = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(keys.Public);
            pubKey = spki.ToAsn1Object().GetDerEncoded();
            return true;
        }
    }
}
