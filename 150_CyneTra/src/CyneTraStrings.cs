using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;

namespace CyneTra
{
    /// <summary>
    /// String helpers. Binary data (PDUs, user data) is carried in strings with one char per byte
    /// (0-255); the Split*/Chop* members take their value from the front of such a string and
    /// remove it.
    /// </summary>
    public static class CyneTraStrings
    {
        public enum CharsetInfo
        {
            NAME,
            WithUtf8
        }

        public static readonly string FileSep = Path.DirectorySeparatorChar.ToString();
        public static readonly string Eol = "\r\n";

        private static readonly Random random = new Random();
        private const string RandomChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        // ---- taking values from the front of a byte string ----

        /// <summary>
        /// Removes and returns the first char; '\0' when the string is empty.
        /// </summary>
        public static char ChopChar(ref string s)
        {
            if (string.IsNullOrEmpty(s))
                return '\0';
            char c = s[0];
            s = s.Substring(1);
            return c;
        }

        public static char Splitchar(ref string s)
        {
            return ChopChar(ref s);
        }

        /// <summary>
        /// Removes and returns the text before the first separator (the separator is removed too);
        /// without a separator the whole string is returned and s becomes "".
        /// </summary>
        public static string Splithead(char separator, ref string s)
        {
            if (s == null)
                return "";
            int i = s.IndexOf(separator);
            string head;
            if (i < 0)
            {
                head = s;
                s = "";
            }
            else
            {
                head = s.Substring(0, i);
                s = s.Substring(i + 1);
            }
            return head;
        }

        /// <summary>
        /// Removes and returns the first count chars (fewer if the string is shorter).
        /// </summary>
        public static string Splitnum(int count, ref string s)
        {
            if (s == null)
                return "";
            if (count < 0)
                count = 0;
            if (count > s.Length)
                count = s.Length;
            string head = s.Substring(0, count);
            s = s.Substring(count);
            return head;
        }

        /// <summary>
        /// Removes and returns a variable length unsigned integer (WAP uintvar): 7 bits per byte,
        /// most significant first, the top bit set on every byte but the last.
        /// </summary>
        public static uint SplitUIntVal(ref string s)
        {
            uint value = 0;
            while (!string.IsNullOrEmpty(s))
            {
                char c = ChopChar(ref s);
                value = (value << 7) | (uint)(c & 0x7f);
                if ((c & 0x80) == 0)
                    break;
            }
            return value;
        }

        /// <summary>
        /// Removes and returns a 16-bit unsigned integer in network (big endian) order.
        /// </summary>
        public static ushort SplitUint16(ref string s)
        {
            int hi = ChopChar(ref s) & 0xff;
            int lo = ChopChar(ref s) & 0xff;
            return (ushort)((hi << 8) | lo);
        }

        /// <summary>
        /// Encodes a value as a WAP uintvar, the form SplitUIntVal reads (e.g. 340000 gives the
        /// three bytes 0x94 0xE0 0x20).
        /// </summary>
        public static string LittleEndianEncode(int value)
        {
            uint v = (uint)value;
            StringBuilder sb = new StringBuilder();
            sb.Insert(0, (char)(v & 0x7f));
            v >>= 7;
            while (v > 0)
            {
                sb.Insert(0, (char)(0x80 | (v & 0x7f)));
                v >>= 7;
            }
            return sb.ToString();
        }

        public static void RemoveTrailingZeroes(ref string s)
        {
            if (s != null)
                s = s.TrimEnd('\0');
        }

        /// <summary>
        /// Cuts the trailing zero bytes (e.g. the unused end of a receive buffer).
        /// </summary>
        public static void RemoveTrailingZeroes(ref byte[] data)
        {
            if (data == null)
                return;
            int length = data.Length;
            while (length > 0 && data[length - 1] == 0)
                length--;
            if (length != data.Length)
                Array.Resize(ref data, length);
        }

        // ---- conversions ----

        /// <summary>
        /// Two hex digits per char, e.g. "AB" gives "4142".
        /// </summary>
        public static string ToHexString(string s)
        {
            if (s == null)
                return "";
            StringBuilder sb = new StringBuilder(s.Length * 2);
            foreach (char c in s)
                sb.Append((c & 0xff).ToString("X2"));
            return sb.ToString();
        }

        public static string ToHexString(byte b)
        {
            return b.ToString("X2");
        }

        /// <summary>
        /// Four hex digits per char (UCS-2), e.g. "A" gives "0041".
        /// </summary>
        public static string ToWideHexString(string s)
        {
            if (s == null)
                return "";
            StringBuilder sb = new StringBuilder(s.Length * 4);
            foreach (char c in s)
                sb.Append(((int)c).ToString("X4"));
            return sb.ToString();
        }

        /// <summary>
        /// The reverse of ToHexString; a trailing odd digit and non-hex pairs are skipped.
        /// </summary>
        public static string FromHexString(string hex)
        {
            if (string.IsNullOrEmpty(hex))
                return "";
            StringBuilder sb = new StringBuilder(hex.Length / 2);
            for (int i = 0; i + 1 < hex.Length; i += 2)
            {
                int b;
                if (int.TryParse(hex.Substring(i, 2), System.Globalization.NumberStyles.HexNumber, null, out b))
                    sb.Append((char)b);
            }
            return sb.ToString();
        }

        /// <summary>
        /// UCS-2 big endian: each char becomes two byte chars, high byte first.
        /// </summary>
        public static string String2Ucs2(string s)
        {
            if (s == null)
                return "";
            StringBuilder sb = new StringBuilder(s.Length * 2);
            foreach (char c in s)
            {
                sb.Append((char)(c >> 8));
                sb.Append((char)(c & 0xff));
            }
            return sb.ToString();
        }

        /// <summary>
        /// The integer value of a string; 0 when it is not a number.
        /// </summary>
        public static int String2Int(string s)
        {
            int value;
            if (s != null && int.TryParse(s.Trim(), out value))
                return value;
            return 0;
        }

        /// <summary>
        /// One byte per char (the low 8 bits).
        /// </summary>
        public static byte[] StringToByteArray(string s)
        {
            if (s == null)
                return new byte[0];
            byte[] bytes = new byte[s.Length];
            for (int i = 0; i < s.Length; i++)
                bytes[i] = (byte)s[i];
            return bytes;
        }

        public static string ByteArrayToString(byte[] bytes)
        {
            if (bytes == null)
                return "";
            StringBuilder sb = new StringBuilder(bytes.Length);
            foreach (byte b in bytes)
                sb.Append((char)b);
            return sb.ToString();
        }

        public static string StringArrToString(string[] values)
        {
            return values == null ? "" : string.Join(",", values);
        }

        /// <summary>
        /// Line breaks and tabs become single spaces, so the text fits on one log line.
        /// </summary>
        public static string SingleLine(string s)
        {
            if (s == null)
                return "";
            return s.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');
        }

        public static string UrlEncode(string s)
        {
            return s == null ? "" : HttpUtility.UrlEncode(s);
        }

        public static string UrlEncode(string s, Encoding encoding)
        {
            return s == null ? "" : HttpUtility.UrlEncode(s, encoding ?? Encoding.UTF8);
        }

        public static string UrlDecode(string s)
        {
            return s == null ? "" : HttpUtility.UrlDecode(s);
        }

        // ---- random values ----

        public static string RandomString()
        {
            return RandomString(16);
        }

        public static string RandomString(int length)
        {
            StringBuilder sb = new StringBuilder(length);
            lock (random)
                for (int i = 0; i < length; i++)
                    sb.Append(RandomChars[random.Next(RandomChars.Length)]);
            return sb.ToString();
        }

        /// <summary>
        /// A random positive integer as text.
        /// </summary>
        public static string RandomIntString()
        {
            lock (random)
                return random.Next(1, int.MaxValue).ToString();
        }

        // ---- files and paths ----

        /// <summary>
        /// Writes the text to the file, replacing it (UTF-8).
        /// </summary>
        public static void OzSaveFile(string fileName, string text)
        {
            File.WriteAllText(fileName, text ?? "", Encoding.UTF8);
        }

        /// <summary>
        /// Resolves "." and ".." parts, e.g. "a/b/../c" gives the full path of "a/c".
        /// </summary>
        public static string SimplifyPath(string path)
        {
            return Path.GetFullPath(path);
        }

        /// <summary>
        /// The names of the character sets this runtime can encode with, e.g. "utf-8",
        /// "iso-8859-1"; WithUtf8 makes sure "utf-8" is among them.
        /// </summary>
        public static ArrayList CharsetNames(CharsetInfo info)
        {
            ArrayList names = new ArrayList();
            foreach (EncodingInfo e in Encoding.GetEncodings())
                if (!names.Contains(e.Name))
                    names.Add(e.Name);
            if (info == CharsetInfo.WithUtf8 && !names.Contains("utf-8"))
                names.Add("utf-8");
            return names;
        }
    }
}
