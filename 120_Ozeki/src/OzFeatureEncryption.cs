using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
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
        #region RSA with text

        /// <summary>
        /// Encrypts the text with the public key: with RSA and AES when large (any length),
        /// with RSA alone otherwise (short texts only); base64, null when it fails.
        /// </summary>
        public static string Encrypt(string text, string publicKey, Encoding encoding = null, bool large = true, bool optimalAsymmetricEncryptionPadding = true)
        {
            try
            {
                byte[] data = (encoding ?? Encoding.UTF8).GetBytes(text ?? string.Empty);
                return Convert.ToBase64String(Encrypt(data, publicKey, large, optimalAsymmetricEncryptionPadding));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Decrypts text made by Encrypt(text, publicKey, ...) with the private key (base64 form
        /// of OzRSAKeys.PrivateKey); null when it cannot be decrypted.
        /// </summary>
        public static string Decrypt(string encryptedText, string privateKey)
        {
            try
            {
                return Decrypt(encryptedText, new OzRSAKeys(privateKey));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Decrypts text made by Encrypt(text, publicKey, ...) with the same large and padding
        /// settings; null when it cannot be decrypted.
        /// </summary>
        public static string Decrypt(string encryptedText, OzRSAKeys privateKey, Encoding encoding = null, bool large = true, bool optimalAsymmetricEncryptionPadding = true)
        {
            try
            {
                byte[] data = Decrypt(Convert.FromBase64String(encryptedText), privateKey, large, optimalAsymmetricEncryptionPadding);
                return data == null ? null : (encoding ?? Encoding.UTF8).GetString(data);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Encrypts the file with the public key (a random AES key, itself RSA encrypted, at the
        /// front of the output).
        /// </summary>
        public static bool EncryptFile(string inputFilePath, string outputFilePath, string publicKey)
        {
            return OzRSAEncrypt.EncryptFile(publicKey, inputFilePath, outputFilePath);
        }

        public static bool DecryptFile(string inputFilePath, string outputFilePath, string privateKey, Action<long, long, double> progressUpdate = null)
        {
            return OzRSAEncrypt.DecryptFile(privateKey, inputFilePath, outputFilePath, progressUpdate);
        }

        /// <summary>
        /// Replaces the server's key pair (e.g. with the one of a restored backup) and saves it;
        /// null or a key without its private part is ignored.
        /// </summary>
        public static void ReplaceRSAKey(OzRSAKeys keys)
        {
            if (keys == null || keys.PrivateKeyParameters == null) return;
            lock (_sync)
            {
                _rsaKey = keys;
                OzCertIO.SaveCertToFile(Encoding.ASCII.GetBytes(keys.PrivateKey), RSAKeyPath);
            }
        }

        #endregion

        #region AES and 3DES with a password or key

        private static byte[] aesKeyFromPassword(string password)
        {
            var aes = new OzAES(32);
            aes.SetSecurityKey(password);
            return aes.SymmetricKey;
        }

        /// <summary>
        /// AES with a key derived from the password; base64 of the random IV and the encrypted
        /// UTF-8 text.
        /// </summary>
        public static string EncryptAES(string text, string password)
        {
            return Convert.ToBase64String(EncryptAES(Encoding.UTF8.GetBytes(text ?? string.Empty), password));
        }

        public static byte[] EncryptAES(byte[] data, string password)
        {
            return OzAES.EncryptBytesToBytes(data ?? new byte[0], aesKeyFromPassword(password));
        }

        /// <summary>
        /// Text made by EncryptAES with the same password; null when it cannot be decrypted.
        /// </summary>
        public static string DecryptAES(string encryptedText, string password)
        {
            try
            {
                byte[] data = DecryptAES(Convert.FromBase64String(encryptedText ?? string.Empty), password);
                return data == null ? null : Encoding.UTF8.GetString(data);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static byte[] DecryptAES(byte[] data, string password)
        {
            return OzAES.DecryptBytesToBytes(data, aesKeyFromPassword(password));
        }

        /// <summary>
        /// AES with the key given in base64 (16, 24 or 32 bytes, see OzAES.GenerateSymmetricKeyString).
        /// </summary>
        public static string EncryptAES_Base64Key(string text, string base64Key)
        {
            return OzAES.EncryptString(text, base64Key);
        }

        /// <summary>
        /// Text made by EncryptAES_Base64Key with the same key; null when it cannot be decrypted.
        /// </summary>
        public static string DecryptAES_Base64key(string encryptedText, string base64Key)
        {
            return OzAES.DecryptString(encryptedText, base64Key);
        }

        /// <summary>
        /// 3DES with the key, or with this computer's hardware-bound password when key is null,
        /// so the text can only be read back on this computer.
        /// </summary>
        public static string Encrypt3DES(string text, string key = null)
        {
            return new Oz3DESEncrypt(key ?? ZaltaVel.PasswordFromHardwareID).Encrypt(text ?? string.Empty);
        }

        public static string Decrypt3DES(string encryptedText, string key = null)
        {
            try
            {
                return new Oz3DESEncrypt(key ?? ZaltaVel.PasswordFromHardwareID).Decrypt(encryptedText);
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region Storage passwords and the server's certificate

        private static string _hardwareIDInstallExtension;

        private static string HardwareIDExtensionPath
        {
            get { return Path.Combine(ZenbeNex.DataDir, "Encryption", "HardwareIDExtension.txt"); }
        }

        /// <summary>
        /// A random text made once per installation and kept in the Encryption folder; mixed
        /// into the storage passwords, and carried by backups so a restored installation reads
        /// its stored secrets.
        /// </summary>
        public static string HardwareID_InstallExtension
        {
            get
            {
                lock (_sync)
                {
                    if (_hardwareIDInstallExtension != null) return _hardwareIDInstallExtension;
                    if (File.Exists(HardwareIDExtensionPath))
                        _hardwareIDInstallExtension = File.ReadAllText(HardwareIDExtensionPath).Trim();
                    if (string.IsNullOrEmpty(_hardwareIDInstallExtension))
                    {
                        _hardwareIDInstallExtension = CyneTraStrings.RandomString(32);
                        OzCertIO.SaveCertToFile(Encoding.ASCII.GetBytes(_hardwareIDInstallExtension), HardwareIDExtensionPath);
                    }
                    return _hardwareIDInstallExtension;
                }
            }
            set
            {
                if (string.IsNullOrEmpty(value)) return;
                lock (_sync)
                {
                    _hardwareIDInstallExtension = value;
                    OzCertIO.SaveCertToFile(Encoding.ASCII.GetBytes(value), HardwareIDExtensionPath);
                }
            }
        }

        /// <summary>
        /// The password a store named name is kept encrypted with: bound to this computer's
        /// hardware and installation, so the files cannot be read elsewhere.
        /// </summary>
        public static string GetPasswordForStorage_NonTransferAble(string name)
        {
            return CyneTraStrings.sha256(ZaltaVel.PasswordFromHardwareID + "*" + HardwareID_InstallExtension + "*" + name);
        }

        private static OzCertificate _certificate;

        /// <summary>
        /// The server's own certificate for TLS links to other stations (Certificates/Server.pfx),
        /// self-signed and made on first use.
        /// </summary>
        public static OzCertificate Certificate
        {
            get
            {
                lock (_sync)
                {
                    return _certificate ??= new OzCertificate
                    {
                        Name = "Server",
                        CN = Environment.MachineName,
                        FileName = "Server.pfx",
                        PfxPassword = GetPasswordForStorage_NonTransferAble("Certificate")
                    };
                }
            }
        }

        #endregion

        #region Signatures

        /// <summary>
        /// Whether the signature (base64) was made over the text with the private key of the
        /// public key (PEM or base64), in the scheme Sign uses. Anything that cannot be checked
        /// is not valid.
        /// </summary>
        public static bool IsSignatureValid(string text, string signature, string publicKey)
        {
            if (text == null || string.IsNullOrEmpty(signature) || string.IsNullOrEmpty(publicKey)) return false;
            try
            {
                var keys = new OzRSAKeys(false, 2048);
                keys.PublicKey = publicKey;
                return new OzRSASign(keys).Verify(text, signature);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Whether the signature was made over the data with the key of the certificate (RSA,
        /// SHA-384, PKCS #1 as Sign). Anything that cannot be checked is not valid.
        /// </summary>
        public static bool IsSignatureValid(byte[] data, byte[] signature, X509Certificate2 certificate)
        {
            if (data == null || signature == null || certificate == null) return false;
            try
            {
                using (RSA rsa = certificate.GetRSAPublicKey())
                {
                    return rsa != null && rsa.VerifyData(data, signature, HashAlgorithmName.SHA384, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Whether the certificate was issued by the authority, directly or through the
        /// intermediate certificates given. Only the authority is trusted as a root.
        /// </summary>
        public static bool IsSignatureValid(X509Certificate2 certificate, X509Certificate2 authority, X509Certificate2Collection additionalCerts)
        {
            if (certificate == null || authority == null) return false;
            try
            {
                using (var chain = new X509Chain())
                {
                    chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                    chain.ChainPolicy.CustomTrustStore.Add(authority);
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    if (additionalCerts != null) chain.ChainPolicy.ExtraStore.AddRange(additionalCerts);
                    return chain.Build(certificate);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Whether the certificate was issued by the program maker's root certificate. That root
        /// certificate is not in this program, so no certificate can be confirmed and the answer
        /// is always false.
        /// </summary>
        public static bool IsOzekiSignedCert(X509Certificate2 certificate, X509Certificate2Collection additionalCerts)
        {
            return false;
        }

        #endregion
    }
}
