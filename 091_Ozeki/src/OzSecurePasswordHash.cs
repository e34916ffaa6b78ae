using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Provides methods to hash passwords with a salt.
    /// </summary>
    public class OzSecurePasswordHash
    {

        /// <summary>
        /// The password is encoded as UTF-8. The salt must be Base64, or Convert.FromBase64String
        /// throws FormatException. The derived key is returned in Base64.
        /// </summary>
        public string GetPasswordHash(string password, string salt)
        {
            return Convert.ToBase64String(
                GetPasswordHash(
                Encoding.UTF8.GetBytes(password),
                Convert.FromBase64String(salt)));
        }

        /// <summary>
        /// Generates an hashed password from a given password and salt.
        /// </summary>
        /// <param name="password">The Password</param>
        /// <param name="salt">A salt</param>
        /// <returns>The hashed bytes.</returns>
        public byte[] GetPasswordHash(byte[] password, byte[] salt)
        {
            // The password is the HMAC key, and the salt followed by a block counter is the
            // message. Each output block XORs IterationCount chained HMAC results, in the PBKDF2
            // manner.
            using (HMACSHA256 hasher = new HMACSHA256(password))
            {
                // Hash size in bytes, rounded up to whole bytes; 256 bits gives 32.
                int hlen = hasher.HashSize / 8;
                if ((hasher.HashSize & 7) != 0)
                {
                    hlen++;
                }
                // Number of blocks, rounded up below. Example: a 40-byte key with 32-byte blocks
                // gives l = 2, so 64 bytes are produced and the first 40 are kept.
                int l = KeyByteLength / hlen;
                // A zero length gives zero blocks and an empty array; a negative length throws.
                if (KeyByteLength > 0xFFFFFFFFL * hlen || KeyByteLength < 0)
                {
                    throw new ArgumentOutOfRangeException("dklen");
                }
                if (KeyByteLength % hlen != 0)
                {
                    l++;
                }
                byte[] buffer = new Byte[salt.Length + 4];
                Buffer.BlockCopy(salt, 0, buffer, 0, salt.Length);
                using (MemoryStream resultStream = new MemoryStream())
                {
                    // The block counter starts at 1 and is written big-endian after the salt, so
                    // block 1 ends in 00 00 00 01.
                    for (int i = 0; i < l; i++)
                    {
                        //_pad counter message number to message
                        buffer[salt.Length] = (byte)(((i + 1) >> 24) & 0xFF);
                        buffer[salt.Length + 1] = (byte)(((i + 1) >> 16) & 0xFF);
                        buffer[salt.Length + 2] = (byte)(((i + 1) >> 8) & 0xFF);
                        buffer[salt.Length + 3] = (byte)(((i + 1)) & 0xFF);

                        byte[] message = hasher.ComputeHash(buffer);
                        Array.Clear(buffer, salt.Length, 4);

                        byte[] outbytes = message;
                        // With IterationCount of 1 or less, only the first HMAC forms the block.
                        for (int j = 1; j < IterationCount; j++)
                        {
                            message = hasher.ComputeHash(message);
                            for (int k = 0; k < outbytes.Length; k++)
                            {
                                outbytes[k] ^= message[k];
                            }
                        }
                        resultStream.Write(outbytes, 0, outbytes.Length);
                        Array.Clear(message, 0, message.Length);
                        Array.Clear(outbytes, 0, outbytes.Length);
                    }

                    var outBuffer = new byte[KeyByteLength];

                    resultStream.Position = 0;
                    resultStream.Read(outBuffer, 0, KeyByteLength);
                    // Zeros are written over the whole stream after copying out. This keeps the
                    // full blocks, including bytes past KeyByteLength, from staying in its buffer.
                    resultStream.Position = 0;
                    for (long i = 0; i < resultStream.Length; i++)
                    {
                        resultStream.WriteByte(0);
                    }

                    Array.Clear(buffer, 0, buffer.Length);
                    return outBuffer;
                }
            }
        }

        /// <summary>The length of the key generated in bits. Must be an even number.
        /// Default is 256.</summary>
        public int KeyBitLength { get; private set; }

        /// <summary>
        /// The length of the key generated in bytes. 
        /// </summary>
        public int KeyByteLength { get; private set; }

        /// <summary>The number of iterations for the hashing. 
        /// Needs to be a positive interger, default is 10000.</summary>
        public int IterationCount { get; private set; }

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="keyBitLength">The length of the key generated in bits. Must be an even number.
        /// Default is 256. </param>
        /// <param name="iteration">The number of hashing iterations. Needs to be a positive interger, default is 10000.</param>
        public OzSecurePasswordHash(int keyBitLength = 256, int iteration = 10000)
        {
            KeyBitLength = keyBitLength;
            IterationCount = iteration;
            // Integer division drops leftover bits, so 260 bits gives 32 bytes.
            KeyByteLength = keyBitLength / 8;
        }
    }
}
