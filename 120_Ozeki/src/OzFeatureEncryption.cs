using System;
using System.IO;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// The server's encryption services: its RSA key pair (browsers encrypt passwords with the
    /// public key; the server keeps secrets encrypted with it), RSA encryption and decryption for
    /// other keys, and signing. The key pair is kept in the Encryption folder of the data directory
    /// and is made on first use.
    /// </summary>
    [OzA_NiceTypeName("Encryption")]
    public class OzFeatureEncryption : OzFeature
    {
        private static readonly object _sync = new object();
        private static OzFeatureEncryption _instance;
        private static OzRSAKeys _rsaKey;

        /// <summary>
        /// Whether the configuration files are stored encrypted.
        /// </summary>
        public static bool EncryptConfigDirectory { get; set; } = false;

        public static OzFeatureEncryption Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                            _instance = new OzFeatureEncryption();
                    }
                }
                return _instance;
            }
        }

        private OzFeatureEncryption()
        {
        }

        private static string RSAKeyPath
        {
            get { return Path.Combine(ZenbeNex.DataDir, "Encryption", "RSAKey.txt"); }
        }

        /// <summary>
        /// The server's key pair, loaded from its file or made and saved on first use.
        /// </summary>
        public static OzRSAKeys RSAKey
        {
            get
            {
                lock (_sync)
                {
                    if (_rsaKey != null)
                        return _rsaKey;

                    try
                    {
                        if (File.Exists(RSAKeyPath))
                            _rsaKey = new OzRSAKeys(File.ReadAllText(RSAKeyPath).Trim());
                    }
                    catch (Exception ex)
                    {
                        OzLogger.Log(Instance.M.LogSource, LogLevel.Warning, "Could not load the RSA key, a new one is made. " + ex.Message);
                        _rsaKey = null;
                    }

                    if (_rsaKey == null || _rsaKey.PrivateKeyParameters == null)
                    {
                        _rsaKey = new OzRSAKeys(true, 2048);
                        OzCertIO.SaveCertToFile(Encoding.ASCII.GetBytes(_rsaKey.PrivateKey), RSAKeyPath);
                    }
                    return _rsaKey;
                }
            }
        }

        /// <summary>
        /// Encrypts the text for this server (RSA and AES); null when it fails.
        /// </summary>
        public static string Encrypt(string text)
        {
            try
            {
                return new OzRSAEncrypt(RSAKey).EncryptLarge(Encoding.UTF8.GetBytes(text ?? string.Empty));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Decrypts text made by Encrypt; null when it cannot be decrypted.
        /// </summary>
        public static string Decrypt(string encryptedText)
        {
            try
            {
                return new OzRSAEncrypt(RSAKey).DecryptLarge(encryptedText, Encoding.UTF8);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Encrypts the data with the public key: directly with RSA, or with RSA and AES when large.
        /// </summary>
        public static byte[] Encrypt(byte[] data, string publicKey, bool large, bool optimalAsymmetricEncryptionPadding)
        {
            var rsa = new OzRSAEncrypt(new OzRSAKeys(string.Empty, publicKey, 2048));
            return large
                ? rsa.EncryptLargeByteArray(data, 16, optimalAsymmetricEncryptionPadding)
                : rsa.Encrypt(data, optimalAsymmetricEncryptionPadding);
        }

        /// <summary>
        /// Decrypts data made by Encrypt with the private key of the pair; null when it fails.
        /// </summary>
        public static byte[] Decrypt(byte[] data, OzRSAKeys privateKey, bool large, bool optimalAsymmetricEncryptionPadding)
        {
            var rsa = new OzRSAEncrypt(privateKey);
            return large
                ? rsa.DecryptLargeByteArray(data, optimalAsymmetricEncryptionPadding)
                : rsa.Decrypt(data, optimalAsymmetricEncryptionPadding);
        }

        /// <summary>
        /// Signs the text with the private key (base64 form of OzRSAKeys.PrivateKey).
        /// </summary>
        public static bool Sign(string text, string privateKey, out string signature)
        {
            try
            {
                signature = new OzRSASign(new OzRSAKeys(privateKey)).Sign(text);
                return true;
            }
            catch (Exception ex)
            {
                OzLogger.Log(Instance.M.LogSource, LogLevel.Warning, "Could not sign data. " + ex.Message);
                signature = null;
                return false;
            }
        }
    }
}
