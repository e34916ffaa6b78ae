/*
 * Encrypts text with a key derived from a password and packs version, salt, nonce, cipher text and
 * tag into one Base64 string. Decrypt reads the same layout back and sorts each outcome into an
 * OzDecryptResult. Both sides derive the key through deriveKey, so they must use the same key size
 * and iteration count. The tag size is fixed per instance.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Password based AES-GCM text encryption. The key is derived from the password with PBKDF2
    /// (SHA-256, a random salt per message). The result is Base64 of: version byte, salt (16),
    /// nonce (12), cipher text, tag (macSizeInBits / 8).
    /// </summary>
    public class OzAes_GCM
    {
        private const byte Version = 1;
        private const int SaltSize = 16;
        private const int NonceSize = 12;

        private readonly int _tagSize;

        public OzAes_GCM(int macSizeInBits)
        {
            // For example, 128 bits gives a 16-byte tag. AesGcm accepts tags of 12 to 16 bytes, so
            // other sizes fail when the cipher is created.
            _tagSize = macSizeInBits / 8;
        }

        public string Encrypt(string plainText, string password, int keySizeInBits, int iterations)
        {
            // A null text is encrypted as an empty string.
            byte[] plain = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
            // A fresh salt and nonce on every call mean the same text and password give different
            // output each time.
            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
            byte[] nonce = RandomNumberGenerator.GetBytes(NonceSize);
            // keySizeInBits / 8 bytes, for example 32 for 256; AesGcm needs a key of 16, 24 or 32
            // bytes.
            byte[] key = deriveKey(password, salt, keySizeInBits, iterations);

            byte[] cipher = new byte[plain.Length];
            byte[] tag = new byte[_tagSize];
            using (var aes = new AesGcm(key, _tagSize))
            {
                aes.Encrypt(nonce, plain, cipher, tag);
            }

            // GCM cipher text is as long as the plain text; for example, 5 bytes of text with a
            // 16-byte tag make 1 + 16 + 12 + 5 + 16 = 50 bytes.
            byte[] result = new byte[1 + SaltSize + NonceSize + cipher.Length + _tagSize];
            result[0] = Version;
            Buffer.BlockCopy(salt, 0, result, 1, SaltSize);
            Buffer.BlockCopy(nonce, 0, result, 1 + SaltSize, NonceSize);
            Buffer.BlockCopy(cipher, 0, result, 1 + SaltSize + NonceSize, cipher.Length);
            Buffer.BlockCopy(tag, 0, result, result.Length - _tagSize, _tagSize);
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// Text that is not in the encrypted form comes back unchanged with NotEncryptedMessage.
        /// </summary>
        public OzDecryptResult Decrypt(string encryptedText, string password, out string plainText, int keySizeInBits, int iterations)
        {
            // Set first, so each early return hands the input back unchanged.
            plainText = encryptedText;
            if (string.IsNullOrEmpty(encryptedText))
                return OzDecryptResult.EmptyData;

            byte[] data;
            try
            {
                data = Convert.FromBase64String(encryptedText);
            }
            catch (FormatException)
            {
                return OzDecryptResult.NotEncryptedMessage;
            }

            // Anything shorter than the fixed parts (45 bytes with a 16-byte tag), or with another
            // first byte, is treated as plain text. An empty cipher text part is allowed.
            if (data.Length < 1 + SaltSize + NonceSize + _tagSize || data[0] != Version)
                return OzDecryptResult.NotEncryptedMessage;

            byte[] salt = new byte[SaltSize];
            byte[] nonce = new byte[NonceSize];
            byte[] cipher = new byte[data.Length - 1 - SaltSize - NonceSize - _tagSize];
            byte[] tag = new byte[_tagSize];
            Buffer.BlockCopy(data, 1, salt, 0, SaltSize);
            Buffer.BlockCopy(data, 1 + SaltSize, nonce, 0, NonceSize);
            Buffer.BlockCopy(data, 1 + SaltSize + NonceSize, cipher, 0, cipher.Length);
            Buffer.BlockCopy(data, data.Length - _tagSize, tag, 0, _tagSize);

            // A different key size or iteration count than at encryption gives another key. The
            // tag check then fails and the result is WrongPassword.
            byte[] key = deriveKey(password, salt, keySizeInBits, iterations);
            byte[] plain = new byte[cipher.Length];
            try
            {
                using (var aes = new AesGcm(key, _tagSize))
                {
                    aes.Decrypt(nonce, cipher, tag, plain);
                }
            }
            catch (CryptographicException)
            {
                // The tag does not match: wrong password or altered data
                plainText = null;
                return OzDecryptResult.WrongPassword;
            }

            plainText = Encoding.UTF8.GetString(plain);
            return OzDecryptResult.Success;
        }

        private static byte[] deriveKey(string password, byte[] salt, int keySizeInBits, int iterations)
        {
            // A null password is used as an empty one.
            return Rfc2898DeriveBytes.Pbkdf2(password ?? string.Empty, salt, iterations, HashAlgorithmName.SHA256, keySizeInBits / 8);
        }
    }
}
