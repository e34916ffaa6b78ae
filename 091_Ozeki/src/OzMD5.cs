using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Ozeki
{
    /// <summary>
    /// MD5 hash utility
    /// </summary>
    public class OzMD5
    {
        /// <summary>
        /// Returns with the hex string of the md5 hash of the text.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string CalculateMD5(string text)
        {
            // Null text throws from Encoding.GetBytes. The result is 32 uppercase hex characters
            // with no separators.
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// Returns with the hex string of the md5 hash of the bytes.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string CalculateMD5HashOfABytes(byte[] bytes)
        {
            // Unlike the text overload, null input gives null rather than an exception.
            if (bytes == null) 
            {
                return null;
            }
            return Convert.ToHexString(MD5.HashData(bytes));
        }
        /// <summary>
        /// Returns with the hex string of the md5 hash of the given file.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string CalculateMD5HashOfAFile(String file)
        {
            byte[] hash = CalculateMD5HashBytesOfAFile(file);
            if(hash == null)
            {
                return null;
            }
            return Convert.ToHexString(hash);
        }
        /// <summary>
        /// Returns with the bytes, forming the md5 hash of the given file.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static byte[] CalculateMD5HashBytesOfAFile(String file)
        {
            // A missing path or a directory gives null. If the file vanishes after this check or
            // cannot be read, the exception from OpenRead propagates.
            if (!System.IO.File.Exists(file))
            {
                return null;
            }

            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(file))
                {
                    // Hashing the stream reads the file in chunks, so a large file is not loaded
                    // into memory at once.
                    return md5.ComputeHash(stream);
                }
            }
        }
    }
}
