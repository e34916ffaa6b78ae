using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// AES-CBC (PKCS7 padding) with a symmetric key of 16, 24 or 32 bytes. Encrypted byte arrays
    /// start with the random IV (16 bytes) they were made with; the file stream methods take the
    /// IV from the caller.
    /// </summary>
    public class OzAES : IOzSymmetricEncryptor
    {
        private const int IvSize = 16;

        public byte[] SymmetricKey { get; private set; }

        /// <summary>
        /// A new random key of keySize bytes.
        /// </summary>
        public OzAES(int keySize)
        {
            SymmetricKey = GenerateSymmetricKey(keySize);
        }

        public OzAES(byte[] symmetricKey)
        {
            SymmetricKey = symmetricKey;
        }

        /// <summary>
        /// Derives the key (of the current key size) from the password.
        /// </summary>
        public void SetSecurityKey(string key)
        {
            int size = SymmetricKey == null ? 16 : SymmetricKey.Length;
            SymmetricKey = Rfc2898DeriveBytes.Pbkdf2(key ?? string.Empty, Encoding.UTF8.GetBytes("OzAES.SecurityKey"), 10000, HashAlgorithmName.SHA256, size);
        }

        public byte[] EncryptBytesToBytes(byte[] toEncrypt)
        {
            return EncryptBytesToBytes(toEncrypt, SymmetricKey);
        }

        /// <summary>
        /// Null when the data cannot be decrypted with the key.
        /// </summary>
        public byte[] DecryptBytesToBytes(byte[] toDecrypt)
        {
            return DecryptBytesToBytes(toDecrypt, SymmetricKey);
        }

        public static byte[] GenerateSymmetricKey(int keySize)
        {
            return RandomNumberGenerator.GetBytes(keySize);
        }

        public static byte[] ParseSymmetricKeyString(string keyBase64)
        {
            return Convert.FromBase64String(keyBase64);
        }

        /// <summary>
        /// A new random key of keySize bytes in base64, the form ParseSymmetricKeyString reads.
        /// </summary>
        public static string GenerateSymmetricKeyString(int keySize)
        {
            return Convert.ToBase64String(GenerateSymmetricKey(keySize));
        }

        public static string CreateKey(int keySize)
        {
            return GenerateSymmetricKeyString(keySize);
        }

        /// <summary>
        /// Base64 of the random IV and the encrypted UTF-8 text.
        /// </summary>
        public static string EncryptString(string text, byte[] key)
        {
            return Convert.ToBase64String(EncryptBytesToBytes(Encoding.UTF8.GetBytes(text ?? string.Empty), key));
        }

        public static string EncryptString(string text, string keyBase64)
        {
            return EncryptString(text, ParseSymmetricKeyString(keyBase64));
        }

        /// <summary>
        /// Text made by EncryptString with the same key; null when it cannot be decrypted.
        /// </summary>
        public static string DecryptString(string encrypted, string keyBase64)
        {
            try
            {
                byte[] data = DecryptBytesToBytes(Convert.FromBase64String(encrypted ?? string.Empty), ParseSymmetricKeyString(keyBase64));
                return data == null ? null : Encoding.UTF8.GetString(data);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Encrypts the file into a new file that starts with the random IV.
        /// </summary>
        public static bool AESEncryptFile(string inputFilePath, string outputFilePath, byte[] key, ref RawProgress progress)
        {
            try
            {
                byte[] iv = RandomNumberGenerator.GetBytes(IvSize);
                using (var output = File.Open(outputFilePath, FileMode.Create))
                {
                    output.Write(iv, 0, iv.Length);
                    return AESEncryptFileStream(inputFilePath, output, key, iv, ref progress);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Decrypts a file made by AESEncryptFile.
        /// </summary>
        public static bool AESDecryptFile(string inputFilePath, string outputFilePath, byte[] key, ref RawProgress progress)
        {
            try
            {
                using (var input = File.OpenRead(inputFilePath))
                {
                    byte[] iv = new byte[IvSize];
                    if (input.Read(iv, 0, IvSize) != IvSize) return false;
                    return AESDecryptFileStream(input, outputFilePath, key, iv, ref progress);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static byte[] EncryptBytesToBytes(byte[] toEncrypt, byte[] key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                byte[] iv = RandomNumberGenerator.GetBytes(IvSize);
                byte[] cipher = aes.EncryptCbc(toEncrypt, iv, PaddingMode.PKCS7);
                byte[] result = new byte[IvSize + cipher.Length];
                Buffer.BlockCopy(iv, 0, result, 0, IvSize);
                Buffer.BlockCopy(cipher, 0, result, IvSize, cipher.Length);
                return result;
            }
        }

        public static byte[] DecryptBytesToBytes(byte[] toDecrypt, byte[] key)
        {
            if (toDecrypt == null || key == null || toDecrypt.Length < IvSize)
                return null;

            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = key;
                    return aes.DecryptCbc(new ReadOnlySpan<byte>(toDecrypt, IvSize, toDecrypt.Length - IvSize),
                        new ReadOnlySpan<byte>(toDecrypt, 0, IvSize), PaddingMode.PKCS7);
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// Encrypts the file into the stream; progress counts the bytes read.
        /// </summary>
        public static bool AESEncryptFileStream(string inputFilePath, Stream output, byte[] key, byte[] iv, ref RawProgress progress)
        {
            try
            {
                using (var input = File.OpenRead(inputFilePath))
                using (var aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = iv;
                    progress.Size = input.Length;
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write, leaveOpen: true))
                    {
                        copy(input, crypto, ref progress);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Decrypts the rest of the stream into the file; progress counts the bytes read.
        /// </summary>
        public static bool AESDecryptFileStream(Stream input, string outputFilePath, byte[] key, byte[] iv, ref RawProgress progress)
        {
            try
            {
                using (var output = File.Open(outputFilePath, FileMode.Create))
                using (var aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = iv;
                    progress.Size = input.CanSeek ? input.Length - input.Position : 0;
                    using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read, leaveOpen: true))
                    {
                        copy(crypto, output, ref progress);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void copy(Stream from, Stream to, ref RawProgress progress)
        {
            var buffer = new byte[81920];
            int read;
            while ((read = from.Read(buffer, 0, buffer.Length)) > 0)
            {
                to.Write(buffer, 0, read);
                progress.Progress += read;
            }
        }

        public void Dispose()
        {
        }
    }
}
