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
