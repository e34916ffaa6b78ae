/*
 * Small string helpers: an MD5 hex digest of UTF-8 text, a trim of whitespace and NUL characters
 * that maps null to empty, and new random GUID text.
 */
using System.Security.Cryptography;
using System.Text;

namespace DalraVel {
    public static class CyneTraStrings {
        public const string WinNewLine = "\r\n";
        
        /// <summary>
        /// Produces 32 lowercase hex characters, two per hash byte; for example, the byte 0x0A
        /// becomes "0a".
        /// </summary>
        public static string md5(string input)
        {
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            using (var md5 = new MD5CryptoServiceProvider())
            {
                inputBytes = md5.ComputeHash(inputBytes);
            }
            var sb = new StringBuilder();
            foreach (byte b in inputBytes)
            {
                sb.Append(b.ToString("x2").ToLower());
            }
            return sb.ToString();
        }
        /// <summary>
        /// Null input yields an empty string, so this method never returns null.
        /// </summary>
        public static string? Trim(string? s) {
            if (s == null) return "";
            return s.Trim(new char[] { ' ', '\r', '\n', '\t', (char)0 });
        }

        public static string CreateGUID() {
            return System.Guid.NewGuid().ToString();
        }
    }
}
