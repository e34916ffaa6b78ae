/*
 * Holds one RSA key pair in two synchronized forms: BouncyCastle parameter objects used for
 * cryptography, and Base64 DER strings (PKCS#8 private, SubjectPublicKeyInfo public). The strings
 * and KeySize are the data-contract serialized members. Setting either string, or
 * PrivateKeyParameters, re-derives the other form, and the string setters also accept PEM text.
 * Keys can be generated through OzRSAKeyProvider, read from a certificate, imported from or
 * exported to PEM (optionally AES-encrypted), and converted to .NET RSAParameters or an
 * RSACryptoServiceProvider. OzRSAPasswordFinder passes a PEM password to the BouncyCastle reader.
 */
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.OpenSsl;

using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Prng;

namespace Ozeki
{
    [DataContract(Name = "OzRSAKeys", Namespace = "Ozeki")]
    public class OzRSAKeys
    {
        private RsaPrivateCrtKeyParameters _privateKeyParameters;
        public RsaPrivateCrtKeyParameters PrivateKeyParameters
        {
            get
            {
                return this._privateKeyParameters;
            }
            // Setting the private parameters refreshes everything else: both Base64 strings are
            // re-encoded and the public parameters are rebuilt from the modulus and public
            // exponent, so after this setter the two halves match.
            set
            {
                this._privateKeyParameters = value;
                this._privateKey = serializePrivateKey(this._privateKeyParameters);
                this.PublicKeyParameters = new RsaKeyParameters(false, _privateKeyParameters.Modulus, _privateKeyParameters.PublicExponent);
                this._publicKey = serializePublicKey(this.PublicKeyParameters);
            }
        }

        /// <summary>
        /// The private setter is used only by the PrivateKeyParameters and PublicKey setters,
        /// GenerateNew and ImportPEM.
        /// </summary>
        public RsaKeyParameters PublicKeyParameters { get; private set; }

        private string _privateKey;
        [DataMember]
        public string PrivateKey
        {
            get
            {
                return this._privateKey;
            }
            set
            {
                if (IsPEM(value))
                {
                    // No password is given, so an encrypted PEM loads nothing and the import
                    // error is thrown.
                    var OzRSAKey = new OzRSAKeys(false, 2048);
                    // A PEM holding only a public key imports with no error but no private key, so
                    // it is rejected here with the fallback message.
                    if (!ImportPEM(OzRSAKey, value, null, out string err) || OzRSAKey.PrivateKeyParameters == null)
                        throw new ArgumentException(err ?? "This is not a valid private key", nameof(value));
                    // The temporary instance's string is already the re-encoded Base64 DER, so the
                    // property stores that rather than the PEM text.
                    this._privateKey = OzRSAKey.PrivateKey;
                    this.PrivateKeyParameters = OzRSAKey.PrivateKeyParameters;
                }
                else
                {
                    // This raw value is stored only briefly: the setter on the next line
                    // re-encodes the parsed key and replaces it, so the kept string can differ
                    // from the input text. A key that is not an RSA private key with CRT values
                    // makes the cast throw.
                    this._privateKey = value;
                    this.PrivateKeyParameters = (RsaPrivateCrtKeyParameters)PrivateKeyFactory.CreateKey(Convert.FromBase64String(value));
                }
            }
        }
        private string _publicKey;
        [DataMember]
        public string PublicKey
        {
            get
            {
                return this._publicKey;
            }
            set
            {
                if (IsPEM(value))
                {
                    // A PEM holding a private key also works here, because the public half derived
                    // during import is taken. Any private key this instance already holds is left
                    // as it was.
                    var OzRSAKey = CreateFromPEM(value);
                    this._publicKey = OzRSAKey.PublicKey;
                    this.PublicKeyParameters = OzRSAKey.PublicKeyParameters;
                }
                else
                {
                    this._publicKey = value;
                    // Expects Base64 of a DER SubjectPublicKeyInfo. This branch keeps the input
                    // string as given and, like the PEM branch, does not touch the private key.
                    this.PublicKeyParameters = (RsaKeyParameters)PublicKeyFactory.CreateKey(Convert.FromBase64String(value));
                }
            }
        }
        /// <summary>
        /// Size of created keys. Value: 1024, 2048 or 4096, default: 2048.
        /// </summary>
        [DataMember]
        public int KeySize { get; set; }

        /// <summary>
        /// Asks the shared provider for a new pair and fills the fields directly instead of through
        /// the setters, since the provider's DER bytes are already in the stored format. KeySize is
        /// left unchanged.
        /// </summary>
        public void GenerateNew(int keyStrength = 2048)
        {
            OzRSAKeyProvider.Instance.GenerateRSAKeys(keyStrength, out byte[] uint8PrivKey, out byte[] uint8PubKey);
            var privKey = Convert.ToBase64String(uint8PrivKey);
            var pubKey = Convert.ToBase64String(uint8PubKey);
            _privateKeyParameters = (RsaPrivateCrtKeyParameters)PrivateKeyFactory.CreateKey(uint8PrivKey);
            PublicKeyParameters = (RsaKeyParameters)PublicKeyFactory.CreateKey(uint8PubKey);
            _publicKey = pubKey;
            _privateKey = privKey;
        }

        private string serializePrivateKey(RsaPrivateCrtKeyParameters Priv)
        {
            return Convert.ToBase64String(PrivateKeyInfoFactory.CreatePrivateKeyInfo(Priv).ToAsn1Object().GetDerEncoded());
        }

        private string serializePublicKey(RsaKeyParameters Pub)
        {
            return Convert.ToBase64String(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(Pub).ToAsn1Object().GetDerEncoded());
        }

        /// <summary>
        /// Reads the legal sizes of RSACryptoServiceProvider and formats them into an error
        /// message; only the first KeySizes range is reported.
        /// </summary>
        public string GetLegalKeySizes()
        {
            KeySizes[] sizes = null;
            using (var RSA = new RSACryptoServiceProvider(2048))
            {
                sizes = RSA.LegalKeySizes;
            }
            int minSz = sizes[0].MinSize;
            int maxSz = sizes[0].MaxSize;
            int stepSz = sizes[0].SkipSize;
            return $"Invalid key size min: {minSz} max: {maxSz} step: {stepSz}";
        }

        /// <summary>
        /// With no private key, only Modulus and Exponent are filled, giving a public-only
        /// parameter set.
        /// </summary>
        public RSAParameters ToRSAParameters()
        {
            RSAParameters rsa = new RSAParameters();
            if (PrivateKeyParameters == null)
            {
                rsa.Modulus = PublicKeyParameters.Modulus.ToByteArrayUnsigned();
                rsa.Exponent = PublicKeyParameters.Exponent.ToByteArrayUnsigned();
            }
            else
            {
                rsa.Modulus = PrivateKeyParameters.Modulus.ToByteArrayUnsigned();
                rsa.Exponent = PrivateKeyParameters.PublicExponent.ToByteArrayUnsigned();
                rsa.P = PrivateKeyParameters.P.ToByteArrayUnsigned();
                rsa.Q = PrivateKeyParameters.Q.ToByteArrayUnsigned();
                // ToByteArrayUnsigned drops leading zero bytes, but .NET RSA import expects D to
                // be as long as Modulus and DP, DQ and InverseQ to be as long as the primes. For a
                // 2048-bit key, a D whose top byte is zero comes out as 255 bytes and is padded
                // back to 256.
                rsa.D = ConvertRSAParametersField(PrivateKeyParameters.Exponent, rsa.Modulus.Length);
                rsa.DP = ConvertRSAParametersField(PrivateKeyParameters.DP, rsa.P.Length);
                rsa.DQ = ConvertRSAParametersField(PrivateKeyParameters.DQ, rsa.Q.Length);
                rsa.InverseQ = ConvertRSAParametersField(PrivateKeyParameters.QInv, rsa.Q.Length);
            }
            return rsa;
        }

        /// <summary>
        /// Returns the big-endian unsigned bytes of n, left-padded with zeros to size; for example,
        /// n = 0x01FF with size 4 gives 00 00 01 FF. A value that needs more than size bytes
        /// throws.
        /// </summary>
        private static byte[] ConvertRSAParametersField(BigInteger n, int size)
        {
            byte[] bs = n.ToByteArrayUnsigned();

            if (bs.Length == size)
                return bs;

            if (bs.Length > size)
                throw new ArgumentException("Specified size too small", "size");

            byte[] padded = new byte[size];
            Array.Copy(bs, 0, padded, size - bs.Length, bs.Length);
            return padded;
        }

        /// <summary>
        /// The provider is created for KeySize, then ImportParameters loads this pair into it. The
        /// caller owns the returned object and disposes it.
        /// </summary>
        public RSACryptoServiceProvider ToCryptServiceProvider()
        {
            var rsaParameters = new RSACryptoServiceProvider(KeySize);
            var parms = ToRSAParameters();
            rsaParameters.ImportParameters(parms);
            return rsaParameters;
        }

        /// <summary>
        /// Round-trips the pair through an RSACryptoServiceProvider and returns the same DER
        /// formats that OzRSAKeyProvider produces.
        /// </summary>
        public void GenerateBytes(out byte[] privKey, out byte[] pubKey)
        {
            RSACryptoServiceProvider rsa = ToCryptServiceProvider();
            try
            {
                rsa.ExportParameters(true);
                var keyPair = DotNetUtilities.GetRsaKeyPair(rsa);
                var pki = PrivateKeyInfoFactory.CreatePrivateKeyInfo(keyPair.Private);
                privKey = pki.ToAsn1Object().GetDerEncoded();
                var spki = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(keyPair.Public);
                pubKey = spki.ToAsn1Object().GetDerEncoded();
            }
            finally
            {
                // Runs even on failure, so the imported key is not kept in the CSP key store.
                rsa.PersistKeyInCsp = false;
            }
        }

        /// <summary>
        /// Selects the PEM encryption cipher in ExportPrivateKeyAsPEM, where each member maps to
        /// the OpenSSL cipher name written into the PEM.
        /// </summary>
        public enum OzPrivateKeyProtectionAlgorithm
        {
            AES_128_CFB,
            AES_256_CFB,
            AES_256_CBC
        }

        // ### CONSTRUCTORS

        /// <summary>
        /// Create an instance of this class with a newly generated 2048 bit key pair.
        /// </summary>
        public OzRSAKeys() { this.KeySize = 2048; this.GenerateNew(this.KeySize); }

        /// <summary>
        /// With generateNew false, no key is created and all key members stay null. CreateFromPEM
        /// and the PrivateKey setter use this as an empty import target.
        /// </summary>
        public OzRSAKeys(bool generateNew, int keyStrength = 2048) { 
            this.KeySize=keyStrength;
            if(generateNew) GenerateNew(keyStrength);
        }

        /// <summary>
        /// Create an instance with given private key in base64(it has to contain the public key too) format(publicexponent,modulus,P,Q,DP,DQ,InverseQ,D).
        /// Use XmlElement.InnerText to obtain this value from XML.
        /// Or PEM string format.
        /// </summary>
        /// <param name="privateKey"></param>
        public OzRSAKeys(string privateKey) { this.KeySize = 2048; this.PrivateKey = privateKey; }

        /// <summary>
        /// Create an instance with given private key in base64(it has to contain the public key too) format(publicexponent,modulus,P,Q,DP,DQ,InverseQ,D).
        /// Crete an instance with the given private and public keys in base64 or PEM string format.
        /// Use XmlElement.InnerText to obtain private key from XML.
        /// </summary>
        /// <param name="privateKey"></param>
        /// <param name="publicKey"></param>
        public OzRSAKeys(string privateKey, string publicKey, int keyStrength = 2048)
        {
            this.KeySize = keyStrength;
            // A non-empty private key takes precedence and publicKey is then ignored, since the
            // PrivateKey setter also derives the public half.
            if (privateKey != null && !string.IsNullOrEmpty(privateKey))
                this.PrivateKey = privateKey;
            else
                this.PublicKey = publicKey;
        }

        public OzRSAKeys(X509Certificate2 cert) 
        { 
            this.KeySize = 2048;
            // Any failure, such as a certificate without an RSA private key, is swallowed and
            // leaves the instance with no keys.
            try
            {
                var keyPair = DotNetUtilities.GetRsaKeyPair(cert.GetRSAPrivateKey());
                this.PrivateKeyParameters = (RsaPrivateCrtKeyParameters)keyPair.Private;
            }
            catch
            {
            }
        }

        // ### EXPORT TO PEM

        public string ExportPrivateKeyAsPEM(string password = null, OzPrivateKeyProtectionAlgorithm privateKeyProtectionAlgorithm = OzPrivateKeyProtectionAlgorithm.AES_128_CFB)
        {
            using (var textWriter = new StringWriter())
            {
                var pemWriter = new PemWriter(textWriter);
                var askp = PrivateKeyParameters;
                AsymmetricCipherKeyPair keyPair = new AsymmetricCipherKeyPair(PublicKeyParameters, PrivateKeyParameters);
                MiscPemGenerator pemObj;
                // A null password writes the key unencrypted; any other value, even an empty
                // string, encrypts it.
                if (password != null)
                {
                    char[] pass = password.ToCharArray();
                    SecureRandom sr = new SecureRandom(new CryptoApiRandomGenerator());
                    string algorithm;
                    // AES_128_CFB maps to AES-128-CFB and AES_256_CBC to AES-256-CBC; every other
                    // value, AES_256_CFB included, maps to AES-256-CFB.
                    if (OzPrivateKeyProtectionAlgorithm.AES_128_CFB == privateKeyProtectionAlgorithm)
                        algorithm = "AES-128-CFB";
                    else
                        algorithm = privateKeyProtectionAlgorithm == OzPrivateKeyProtectionAlgorithm.AES_256_CBC ? "AES-256-CBC" : "AES-256-CFB";
                    pemObj = new MiscPemGenerator(keyPair, algorithm, pass, sr);
                }
                else
                {
                    pemObj = new MiscPemGenerator(keyPair);
                }
                pemWriter.WriteObject(pemObj.Generate());
                // Flushing before ToString makes sure any PEM text still buffered in the writer
                // reaches the StringWriter.
                pemWriter.Writer.Flush();
                return textWriter.ToString();
            }
        }

        public string ExportPublicKeyAsPEM()
        {
            using (var textWriter = new StringWriter())
            {
                var pemWriter = new PemWriter(textWriter);
                var miscPemGenerator = new MiscPemGenerator(PublicKeyParameters);
                var pemObject = miscPemGenerator.Generate();
                pemWriter.WriteObject(pemObject);
                pemWriter.Writer.Flush();
                return textWriter.ToString();
            }
        }

        public static OzRSAKeys CreateFromPEM(string pemText, string password = null)
        {
            // Empty or null text yields null rather than an instance.
            if (string.IsNullOrEmpty(pemText))
                return null;
            var x = new OzRSAKeys(false, 2048);
            var res = ImportPEM(x, pemText, password, out string err);
            return x;
        }

        /// <summary>
        /// Imports into this instance and returns success plus the error text, just as ImportPEM
        /// does.
        /// </summary>
        public bool ImportFromPEM(string pemText, string password, out string error)
        {
            return ImportPEM(this, pemText, password, out error);
        }

        /// <summary>
        /// Reads the first PEM object and applies it to rsa. A private key in either form sets
        /// PrivateKeyParameters, which also refreshes the public half and both strings; anything
        /// else is tried as an RSA public key. Any exception, such as a wrong password or malformed
        /// text, becomes false with its message in error, while empty text returns false with error
        /// null.
        /// </summary>
        private static bool ImportPEM(OzRSAKeys rsa, string pemText, string password, out string error)
        {
            error = null;
            if (string.IsNullOrEmpty(pemText))
                return false;
            try
            {
                using (TextReader reader = new StringReader(pemText))
                {
                    PemReader pemReader;
                    // The password finder is attached only for a non-empty password, so an empty
                    // password is treated as none.
                    if (!string.IsNullOrEmpty(password))
                    {
                        OzRSAPasswordFinder passwordFinder = new OzRSAPasswordFinder(password);
                        pemReader = new PemReader(reader, passwordFinder);
                    }
                    else
                    {
                        pemReader = new PemReader(reader);
                    }
                    var obj = pemReader.ReadObject();
                    if (obj is RsaPrivateCrtKeyParameters rsaKey)
                    {
                        rsa.PrivateKeyParameters = rsaKey;
                        return true;
                    }
                    else if (obj is AsymmetricCipherKeyPair asymKey && asymKey.Private != null)
                    {
                        rsa.PrivateKeyParameters = (RsaPrivateCrtKeyParameters)asymKey.Private;
                        return true;
                    }
                    else
                    {
                        // The as cast yields null for any non-RSA object, which triggers the error
                        // below.
                        rsa.PublicKeyParameters = (obj as RsaKeyParameters);
                        if (rsa.PublicKeyParameters == null)
                        {
                            error = "This is not a valid public key";
                            return false;
                        }
                        // The public key string is refreshed and any previous private key is
                        // dropped, so the instance holds only the imported public key.
                        rsa._publicKey = rsa.serializePublicKey(rsa.PublicKeyParameters);
                        rsa._privateKeyParameters = null;
                        rsa._privateKey = null;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// This is only a literal prefix check: text with leading whitespace, such as "
        /// -----BEGIN", counts as not PEM and is then parsed as Base64.
        /// </summary>
        public static bool IsPEM(string key)
        {
            if (key.StartsWith("-----BEGIN"))
                return true;
            return false;
        }
    }

    /// <summary>
    /// Used for importing encrypted private key from PEM
    /// </summary>
    public class OzRSAPasswordFinder : IPasswordFinder
    {
        /// <summary>
        /// Get the current password.
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// Create the OzRSAPasswordFinder instance with given password.
        /// </summary>
        /// <param name="password"></param>
        public OzRSAPasswordFinder(string password) { this.Password = password; }

        /// <summary>
        /// Returns a new char array built from the stored password on every call.
        /// </summary>
        public char[] GetPassword()
        {
            return this.Password.ToCharArray();
        }
    }
}
