/*
 * Hides a password for the User-Password attribute. The UTF-8 bytes are zero-padded to whole
 * 16-byte blocks, and each block is XORed with the MD5 of the secret followed by the previous 16
 * bytes. For the first block those bytes are the request authenticator; after that they are the
 * previous hidden block.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// The User-Password attribute, hidden with the shared secret and the request authenticator
    /// (RFC 2865 5.2).
    /// </summary>
    public class OzRadiusPasswordAttribute : OzRadiusAttribute
    {
        private readonly byte[] _hidden;

        public OzRadiusPasswordAttribute(string secret, byte[] requestAuthenticator, string password) : base(RadiusAttributeType.UserPassword)
        {
            byte[] pwd = Encoding.UTF8.GetBytes(password ?? "");
            // An empty password still fills one block, and a 20-byte password is padded to 32.
            int length = Math.Max(16, (pwd.Length + 15) / 16 * 16);
            byte[] padded = new byte[length];
            Buffer.BlockCopy(pwd, 0, padded, 0, pwd.Length);

            byte[] secretBytes = Encoding.UTF8.GetBytes(secret ?? "");
            _hidden = new byte[length];
            // Needs the 16-byte RequestAuthenticator of the packet that will carry this attribute.
            // For non-accounting packets, ToByteArray sends that same value unchanged.
            byte[] previous = requestAuthenticator;
            for (int block = 0; block < length; block += 16)
            {
                byte[] input = new byte[secretBytes.Length + 16];
                Buffer.BlockCopy(secretBytes, 0, input, 0, secretBytes.Length);
                Buffer.BlockCopy(previous, 0, input, secretBytes.Length, 16);
                byte[] b = MD5.HashData(input);
                for (int i = 0; i < 16; i++)
                    _hidden[block + i] = (byte)(padded[block + i] ^ b[i]);
                previous = new byte[16];
                Buffer.BlockCopy(_hidden, block, previous, 0, 16);
            }
        }

        protected override byte[] ValueToByteArray()
        {
            return _hidden;
        }
    }
}
