/*
 * Encrypts and decrypts strings with Triple DES in ECB mode and PKCS7 padding, exchanging
 * ciphertext as Base64 text. Both directions derive the cipher key the same way from the Key
 * string. By default its UTF-8 bytes go through MD5 to give 16 bytes; otherwise the raw bytes are
 * used. EnsureValidTripleDesKey then widens a 16-byte key to 24. Text therefore decrypts only with
 * the same Key and the same hashing choice used to encrypt it.
 */
using System.Security.Cryptography;
using System.Text;

namespace Ozeki
{
    [Obsolete("Do not use it.")]
    public class Oz3DESEncrypt
    {
        public static OzLogSource LogSource = OzLogSource.Create("3DES");

        /// <summary>
        /// Security key.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// An empty key makes the instance pick a random one from CyneTraStrings.RandomString. Its
        /// ciphertext can then be decrypted only through this instance or one given the same Key.
        /// </summary>
        public Oz3DESEncrypt(string key = "")
        {
            if (key == "")
            {
                this.Key = CyneTraStrings.RandomString();
            }
            else
            {
                this.Key = key;
            }
        }

        public void Dispose()
        {

        }

        public void SetSecurityKey(string key)
        {
            this.Key = key;
        }

        public string Encrypt(string toEncrypt)
        {
            return Encrypt(toEncrypt, true);
        }

        public string Encrypt(string toEncrypt, bool useHashing)
        {
            byte[] keyArray;
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);

            if (useHashing)
            {
                byte[] key2 = MD5.HashData(Encoding.UTF8.GetBytes(this.Key));


                keyArray = key2;
            }
            else
            {
                keyArray = Encoding.UTF8.GetBytes(this.Key);
            }

            // Without hashing, the raw UTF-8 key bytes must already have a length TripleDES
            // accepts, or assigning tdes.Key throws.
            keyArray = EnsureValidTripleDesKey(keyArray);

            // Create TripleDES instance
            using TripleDES tdes = TripleDES.Create();
            tdes.Key = keyArray;

            return Convert.ToBase64String(tdes.EncryptEcb(toEncryptArray, PaddingMode.PKCS7));

        }

        public string Decrypt(string cipherString)
        {
            return Decrypt(cipherString, true);
        }

        /// <summary>
        /// The algorithm TripleDES requires a key size of 128 or 192 bits.
        /// </summary>
        public static byte[] EnsureValidTripleDesKey(byte[] keyArray)
        {
            // A 16-byte key k0..k15 becomes k0..k15 followed by k0..k7, the three-part form of the
            // same two-key Triple DES key. Null and every other length are returned unchanged.
            if (keyArray != null && keyArray.Length == 16)
            {
                byte[] newKey = new byte[24];

                // Copy first 16 bytes
                Array.Copy(keyArray, 0, newKey, 0, 16);

                // Copy first 8 bytes again (as per the original algorithm)
                Array.Copy(keyArray, 0, newKey, 16, 8);

                return newKey;
            }

            return keyArray;
        }

        public string Decrypt(string cipherString, bool useHashing)
        {
            // Null or empty input comes back as it is, without decryption. Text that is not valid
            // Base64 makes Convert.FromBase64String throw a FormatException.
            if (string.IsNullOrEmpty(cipherString)) return cipherString;

            byte[] toEncryptArray = Convert.FromBase64String(cipherString);

            byte[] keyArray;

            if (useHashing)
            {
                byte[] key2 = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(this.Key));
                keyArray = key2;
            }
            else
            {
                keyArray = Encoding.UTF8.GetBytes(this.Key);
            }

            keyArray = EnsureValidTripleDesKey(keyArray);

            using TripleDES tdes = TripleDES.Create();
            tdes.Key = keyArray;
            byte[] used = tdes.DecryptEcb(toEncryptArray, PaddingMode.PKCS7);

            return Encoding.UTF8.GetString(used);
        }


    }
}
