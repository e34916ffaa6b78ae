using System;
using System.IO;
using System.Security.Cryptography;

namespace Ozeki
{
    /// <summary>
    /// Wraps an RSA key pair for encryption and decryption, adding AES for data too large for RSA
    /// alone.
    /// </summary>
    public class OzRSAEncrypt
    {
        public OzRSAKeys Keys { get; private set; }

        public OzRSAEncrypt()
        {
            // Takes a pooled or freshly generated key pair.
            Keys = OzRSAKeyMaker.Instance.PopKeys("RSA encryptor");
        }

        public OzRSAEncrypt(OzRSAKeys keys)
        {
            // A null key argument gets a freshly generated key pair rather than an exception.
            if (keys == null)
            {
                Keys = new OzRSAKeys();
            } else
            {
                Keys = keys;
            }
        }

        #region Static functions

        static OzLogSource _logSource = OzLogSource.Create($"{nameof(OzRSAEncrypt)}");

        #endregion //Static functions

        #region Member fuctions

        /// <summary>
        /// Encrypts a string with the RSA algorithm. The string is encrypted with UTF8 encoding.
        /// </summary>
        /// <param name="dataToEncrypt">String to encrypt</param>
        /// <returns>Encrypted string or empty string on error.</returns>
        public string Encrypt(string dataToEncrypt)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(dataToEncrypt);

            // Always uses OAEP, so only the string Decrypt overload with OAEP can reverse it.
            byte[]? encryptedBytes = Encrypt(bytes, true);

            if (encryptedBytes == null)
            {
                OzLogger.Log(_logSource, LogLevel.Error, "Encryption failed! No encryted data!");
                return string.Empty;
            }

            return Convert.ToBase64String(encryptedBytes);
        }

        /// <summary>
        /// Enctypts a byte array with the RSA algorightm.
        /// </summary>
        /// <param name="dataToEncrypt">Data to encrypt.</param>
        /// <param name="optimalAsymmetricEncryptionPadding">Use OAEP padding (RFC 3447: Section 7.1.1).</param>
        /// <returns>Encrypted data or null on error.</returns>
        public byte[]? Encrypt(byte[] dataToEncrypt, bool optimalAsymmetricEncryptionPadding = true)
        {
            try
            {
                // Any error, including input too long for the key, returns null instead of
                // throwing.
                return Keys.ToCryptServiceProvider().Encrypt(dataToEncrypt, optimalAsymmetricEncryptionPadding);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the maximum lenght of data that can be encrypted with RSA keys.
        /// </summary>
        /// <param name="optimalAsymmetricEncryptionPaddin">Chcek if padding is used.</param>
        /// <returns>Lenght of data that can be encrypted in bytes.</returns>
        public int GetMaxEncryptableByteLength(bool optimalAsymmetricEncryptionPaddin)
        {
            if (optimalAsymmetricEncryptionPaddin)
            { 
                // For a 2048-bit key: (2048 - 384) / 8 + 7 = 215 bytes with OAEP, and 245 bytes
                // without.
                return ((Keys.KeySize - 384) / 8 ) + 7 ;
            } else {
                return ((Keys.KeySize - 384) / 8 ) + 37 ;
            }
        }

        /// <summary>
        /// Decrypts a string with RSA. The encrypted string was encrypted with UTF8 encoding.
        /// </summary>
        /// <param name="encryptedData">Encrypted string.</param>
        /// <returns>Decrypted string or empty string on error.</returns>
        public string Decrypt(string encryptedData)
        {
            // Throws FormatException on input that is not Base64, because this call is outside any
            // try.
            byte[] bytes = Convert.FromBase64String(encryptedData);

            byte[]? decryptedBytes = Decrypt(bytes, true);

            if (decryptedBytes == null)
            {
                return string.Empty;
            }

            return System.Text.Encoding.UTF8.GetString(decryptedBytes);
        }

        /// <summary>
        /// Decrypts byte arrays with RSA.
        /// </summary>
        /// <param name="encryptedData">Encrypted data.</param>
        /// <param name="optimalAsymmetricEncryptionPadding">Padding was used.</param>
        /// <returns>DEcrypted byte array or null on error.</returns>
        public byte[]? Decrypt(byte[] encryptedData, bool optimalAsymmetricEncryptionPadding = true)
        {
            try
            {
                // Empty or null input returns an empty array instead of null, so it cannot be told
                // apart from an empty plaintext.
                if (encryptedData == null || encryptedData.Length == 0) return new byte[0];
                return Keys.ToCryptServiceProvider().Decrypt(encryptedData, optimalAsymmetricEncryptionPadding);
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Decrypts a message with RSA.
        /// </summary>
        /// <param name="text">Encrypted message.</param>
        /// <returns>Decrypted message or null on error.</returns>
        public string DecryptJS(string text)
        {
            try
            {
                if (string.IsNullOrEmpty(text))
                {
                    return "";
                }

                byte[] encryptedBytes = Convert.FromBase64String(text);
                Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters rsaKeyParameters = this.Keys.PrivateKeyParameters;
                // Uses PKCS#1 v1.5 padding, not OAEP, so its output is not interchangeable with
                // Encrypt and Decrypt.
                Org.BouncyCastle.Crypto.IAsymmetricBlockCipher asymmetricBlockCipher = new Org.BouncyCastle.Crypto.Encodings.Pkcs1Encoding(new Org.BouncyCastle.Crypto.Engines.RsaEngine());
                asymmetricBlockCipher.Init(false, rsaKeyParameters);
                byte[] decryptedBytes = asymmetricBlockCipher.ProcessBlock(encryptedBytes, 0, encryptedBytes.Length);
                return System.Text.Encoding.UTF8.GetString(decryptedBytes);
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(_logSource,ex, "An error occured ");
                // Returns null on error, although empty input returns "".
                return null;
            }
        }

        /// <summary>
        /// Encrypts a message with RSA.
        /// </summary>
        /// <param name="text">Unencrypted message.</param>
        /// <returns>Encrypted message or null on error.</returns>
        public string EncrpytJS(string text)
        {
            try
            {
                if (string.IsNullOrEmpty(text))
                {
                    return "";
                }

                Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters rsaKeyParameters = this.Keys.PublicKeyParameters;
                // Same PKCS#1 v1.5 encoding as DecryptJS, which is the matching reverse.
                Org.BouncyCastle.Crypto.IAsymmetricBlockCipher asymmetricBlockCipher = new Org.BouncyCastle.Crypto.Encodings.Pkcs1Encoding(new Org.BouncyCastle.Crypto.Engines.RsaEngine());
                asymmetricBlockCipher.Init(true, rsaKeyParameters);
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
                byte[] array = asymmetricBlockCipher.ProcessBlock(bytes, 0, bytes.Length);
                return Convert.ToBase64String(array);
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(_logSource, e, "An error occured ");
                return null;
            }
        }

        #region File encyption methods
        /// <summary>
        /// Encrypts a file using a combined RSA and AES method. The modules decides for the suggested AES
        /// symmetric key size. Encryption is done using a file stream (not advisable for small files).
        /// </summary>
        /// <param name="RSAPublicKey">RSA public key to encrypt with.</param>
        /// <param name="inputFilePath">Path of the input file.</param>
        /// <param name="outputFilePath">Path of the output file.</param>
        /// <param name="progressUpdate">Callback for progress update. Gets called from a different thread at a fixed rate.</param>
        /// <returns>True if encryption was successful.</returns>
        public static bool EncryptFile(string RSAPublicKey, string inputFilePath, string outputFilePath, System.Action<long, long, double> progressUpdate = null)
        {
            RawProgress progress = new RawProgress();
            System.Timers.Timer progressUpdateTimer = new System.Timers.Timer(500);

            OzRSAEncrypt rsa = new OzRSAEncrypt(new OzRSAKeys(string.Empty, RSAPublicKey, 2048));

            // Builds a 16-byte AES key.
            OzAES aes = new OzAES(16);

            // Create iv
            byte[] iv = OzRandomProvider.Instance.GenerateSecureRandomBytes(aes.SymmetricKey.Length);

            // Encrypt key
            byte[] encryptedKey = rsa.Encrypt(aes.SymmetricKey, true);

            if (progressUpdate != null)
            {
                progressUpdateTimer.Elapsed += (object? s, System.Timers.ElapsedEventArgs args) =>
                {
                    // Runs on a timer thread; Size may be zero before AES starts, which gives a
                    // NaN or infinite ratio.
                    progressUpdate(progress.Progress, progress.Size, (double)progress.Progress / progress.Size);
                };
                progressUpdateTimer.Start();
            }

            // File layout: RSA-encrypted key, then the IV, then the AES ciphertext. DecryptFile
            // reads the parts in this order.
            using (FileStream outFs = System.IO.File.Open(outputFilePath, FileMode.Create))
            {
                // Save the encrypted key to the fileStream.
                outFs.Write(encryptedKey, 0, encryptedKey.Length);

                // Save the iv to the outFs.
                outFs.Write(iv, 0, iv.Length);

                // Now encrypt the actual data using AES and save it to the file.
                bool aesOk = OzAES.AESEncryptFileStream(inputFilePath, outFs, aes.SymmetricKey, iv, ref progress);

                progressUpdateTimer.Stop();
                progressUpdateTimer.Dispose();

                if (aesOk && progressUpdate != null)
                {
                    progressUpdate(progress.Size, progress.Size, 1);
                }
                return aesOk;
            }
        }

        /// <summary>
        /// Decrypts a file using a combined RSA and AES method. The modules decides for the suggested AES
        /// symmetric key size. Encryption is done using a file stream (not advisable for small files).
        /// </summary>
        /// <param name="RSAPrivateKey">RSA private key to encrypt with.</param>
        /// <param name="inputFilePath">Path of the input file.</param>
        /// <param name="outputFilePath">Path of the output file.</param>
        /// <param name="progressUpdate">Callback for progress update. Gets called from a different thread at a fixed rate.</param>
        /// <returns >True if encryption was successful.</returns>
        public static bool DecryptFile(string RSAPrivateKey, string inputFilePath, string outputFilePath, System.Action<long, long, double> progressUpdate = null)
        {
            RawProgress progress = new RawProgress();
            System.Timers.Timer progressUpdateTimer = new System.Timers.Timer(500);

            OzRSAEncrypt rsa = new OzRSAEncrypt(new OzRSAKeys(RSAPrivateKey));

            byte[] fileKey;
            byte[] iv;
#pragma warning disable CA1860

            // Read until keylength of key
            int keylen = (rsa.Keys.KeySize / 8);

            byte[] encryptedKey = new byte[keylen];
            using (FileStream inFs = System.IO.File.Open(inputFilePath, FileMode.Open))
            {
                inFs.ReadExactly(encryptedKey, 0, encryptedKey.Length);

                byte[]? fileKey_og = rsa.Decrypt(encryptedKey, true);
                if (fileKey_og == null)
                {
                    return false;
                }
                fileKey = fileKey_og;

                // The IV is assumed to be as long as the decrypted AES key, as written by
                // EncryptFile.
                byte[] iv_og = new byte[fileKey.Length];
                // ReadExactly throws on a truncated file instead of returning false.
                inFs.ReadExactly(iv_og, 0, iv_og.Length);
                iv = iv_og;

                if (progressUpdate != null)
                {
                    progressUpdateTimer.Elapsed += (object? s, System.Timers.ElapsedEventArgs args) =>
                    {
                        progressUpdate(progress.Progress, progress.Size, (double)progress.Progress / progress.Size);
                    };
                    progressUpdateTimer.Start();
                }

                bool aesOk = OzAES.AESDecryptFileStream(inFs, outputFilePath, fileKey, iv, ref progress);

                progressUpdateTimer.Stop();
                progressUpdateTimer.Dispose();

                if (aesOk && progressUpdate != null)
                {
                    progressUpdate(progress.Size, progress.Size, 1);
                }
                return aesOk;
            }

#pragma warning restore CA1860
        }
        #endregion //File encryption methods

        public string EncryptLarge(byte[] DataToEncrypt, int AESKeySize = 16, bool optimalAsymmetricEncryptionPadding = true) {
            var encryptedData = EncryptLargeByteArray(DataToEncrypt, AESKeySize, optimalAsymmetricEncryptionPadding);
            return Convert.ToBase64String(encryptedData);
        }


        public static string EncryptLarge(string RSAPublicKey, string DataToEncrypt, System.Text.Encoding encoding = default, int AESKeySize = 16, bool optimalAsymmetricEncryptionPadding = true)
        {
            if (encoding == default(System.Text.Encoding)) { 
                encoding = System.Text.Encoding.UTF8;
            }
            byte[] byteDataToEncrypt = encoding.GetBytes(DataToEncrypt);
            return EncryptLarge(RSAPublicKey, byteDataToEncrypt, AESKeySize, optimalAsymmetricEncryptionPadding);
        }

        public static string EncryptLarge(string RSAPublicKey, byte[] DataToEncrypt, int AESKeySize = 16, bool optimalAsymmetricEncryptionPadding = true)
        {
            var rsa = new OzRSAEncrypt(new OzRSAKeys(string.Empty, RSAPublicKey, 2048));
            return rsa.EncryptLarge(DataToEncrypt, AESKeySize, optimalAsymmetricEncryptionPadding);
        }

        public byte[] EncryptLargeByteArray(byte[] DataToEncrypt, int AESKeySize = 16, bool optimalAsymmetricEncryptionPadding = true)
        {
            OzRSAEncrypt rsa = this;

            OzAES aes = new OzAES(AESKeySize);
            // The AES key itself is used as the IV, so the RSA block below carries only the key.
            byte[] IV = aes.SymmetricKey;

            int pABytes = 16;
            // Counts the bytes to the next 16-byte boundary and is 1 to 16, never 0; for example,
            // 20 bytes gives 12.
            int padding = pABytes - (DataToEncrypt.Length % pABytes);

            byte[] paddingBytes = BitConverter.GetBytes(padding);

            byte[] KeyBytes = rsa.Encrypt(IV, optimalAsymmetricEncryptionPadding);
            byte[] KeyLength = BitConverter.GetBytes(KeyBytes.Length);

            byte[] EncryptedDataBytes = aes.EncryptBytesToBytes(DataToEncrypt);

            // Layout: 4-byte padding count, 4-byte key length, RSA block, then AES ciphertext,
            // with integers in machine byte order. DecryptLargeByteArray splits it in this order.
            var resultData = CyneTraStrings.ConcatByteArrays(paddingBytes, KeyLength, KeyBytes, EncryptedDataBytes);

            return resultData;
        }



        public string DecryptLarge(string DataToDecrypt, System.Text.Encoding encoding = default, bool optimalAsymmetricEncryptionPadding = true)
        {
            byte[] bytesToDecrypt = Convert.FromBase64String(DataToDecrypt);
            byte[] decryptLargeByteArray = DecryptLargeByteArray(bytesToDecrypt, optimalAsymmetricEncryptionPadding);
            if (encoding == default(System.Text.Encoding)){ 
                encoding = System.Text.Encoding.UTF8;
            }
            return encoding.GetString(decryptLargeByteArray);
        }

        /// <summary>
        /// Decrypts text made by EncryptLarge (decoded to bytes by the given decoder) with the
        /// private key of the keys. False when the key does not open it. The format carries no
        /// signature, so the signer is empty.
        /// </summary>
        public static bool DecryptLarge(OzRSAKeys keys, string dataToDecrypt, out string decrypted, out string signer, Func<string, byte[]> decode)
        {
            signer = string.Empty;
            byte[] data = new OzRSAEncrypt(keys).DecryptLargeByteArray(decode(dataToDecrypt));
            decrypted = data == null ? null : System.Text.Encoding.UTF8.GetString(data);
            return data != null;
        }

        public byte[]? DecryptLargeByteArray(byte[] EncryptedData, bool optimalAsymmetricEncryptionPadding = true)
        {
            // The padding value is read to consume the header, but the rest of this method does
            // not use it.
            int padding = BitConverter.ToInt32(CyneTraStrings.GetByteArraySubstring(EncryptedData, 0, 4), 0);
            int lenOfKey = BitConverter.ToInt32(CyneTraStrings.GetByteArraySubstring(EncryptedData, 4, 4), 0);

            byte[] AESKeyBytes = CyneTraStrings.GetByteArraySubstring(EncryptedData, 8, lenOfKey);
            byte[] EncryptedDataBytes = CyneTraStrings.GetByteArraySubstring(EncryptedData, 8 + lenOfKey, EncryptedData.Length - 8 - lenOfKey);
            // Returns null if RSA decryption fails, which is then passed to OzAES.
            var IV = Decrypt(AESKeyBytes, optimalAsymmetricEncryptionPadding);

            var aes = new OzAES(IV);
            var decryptedBytes = aes.DecryptBytesToBytes(EncryptedDataBytes);

            if (decryptedBytes == null)
            {
                return null;
            }

            return decryptedBytes;
        }
        #endregion //Member functions

        public delegate byte[] StringToBytes(string s);
        public delegate string BytesToString(byte[] b);

    }
}
