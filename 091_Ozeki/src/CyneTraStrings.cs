using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Ozeki
{
    /// <summary>
    /// String, byte and address helpers shared by every part of the program. Null input gives an
    /// empty result rather than an exception unless a method says otherwise.
    /// </summary>
    public static partial class CyneTraStrings
    {
        private const string RandomChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        /// <summary>
        /// Name of the URL parameter that makes a link unique so the browser does not show a
        /// cached page; its value is a page view ID.
        /// </summary>
        public const string NoCacheParameter = "nc";

        #region Hashes and IDs

        /// <summary>
        /// 32 lowercase hex characters of the MD5 of the UTF-8 bytes.
        /// </summary>
        public static string md5(this string input)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(input ?? string.Empty));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        public static string CreateGUID()
        {
            return Guid.NewGuid().ToString();
        }

        public static int CombineHashCodes(params int[] hashCodes)
        {
            var hash = new HashCode();
            foreach (int h in hashCodes) hash.Add(h);
            return hash.ToHashCode();
        }

        public static string RandomString()
        {
            return RandomString(16);
        }

        public static string RandomString(int length)
        {
            var sb = new StringBuilder(length);
            for (int i = 0; i < length; i++) sb.Append(RandomChars[Random.Shared.Next(RandomChars.Length)]);
            return sb.ToString();
        }

        public static string RandomString(int length, bool lettersOnly)
        {
            string chars = lettersOnly ? RandomChars.Substring(0, 52) : RandomChars;
            var sb = new StringBuilder(length);
            for (int i = 0; i < length; i++) sb.Append(chars[Random.Shared.Next(chars.Length)]);
            return sb.ToString();
        }

        /// <summary>
        /// A random positive integer as text.
        /// </summary>
        public static string RandomIntString()
        {
            return Random.Shared.Next(1, int.MaxValue).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The given number of random decimal digits (a phone-number-like text).
        /// </summary>
        public static string RandomIntString(int length)
        {
            var sb = new StringBuilder(length);
            for (int i = 0; i < length; i++) sb.Append((char)('0' + Random.Shared.Next(10)));
            return sb.ToString();
        }

        #endregion

        #region No-cache link parameter

        /// <summary>
        /// "&amp;nc=" and a new page view ID, to put at the end of a link.
        /// </summary>
        public static string NoCacheRandomString()
        {
            return "&" + NoCacheParameter + "=" + RandomString(8);
        }

        public static bool NoCacheRandomStringPresent(string url)
        {
            return NoCacheRandomStringID(url) != null;
        }

        /// <summary>
        /// The page view ID of the link, or null when it has none.
        /// </summary>
        public static string NoCacheRandomStringID(string url)
        {
            if (string.IsNullOrEmpty(url)) return null;
            Match m = Regex.Match(url, "[?&]" + NoCacheParameter + "=([^&#]*)");
            return m.Success ? m.Groups[1].Value : null;
        }

        public static string NoCacheRandomStringRemove(string url)
        {
            if (string.IsNullOrEmpty(url)) return url ?? string.Empty;
            string result = Regex.Replace(url, "&" + NoCacheParameter + "=[^&#]*", string.Empty);
            return Regex.Replace(result, "\\?" + NoCacheParameter + "=[^&#]*&?", "?");
        }

        /// <summary>
        /// The link with a new page view ID.
        /// </summary>
        public static string NoCacheRandomStringUpdate(string url)
        {
            return NoCacheRandomStringRemove(url) + NoCacheRandomString();
        }

        /// <summary>
        /// The link with the given page view ID.
        /// </summary>
        public static string PageViewStringUpdate(string url, string id)
        {
            return NoCacheRandomStringRemove(url) + "&" + NoCacheParameter + "=" + id;
        }

        #endregion

        #region Text

        /// <summary>
        /// Spaces, CR, LF, tabs and NUL characters stripped from both ends; null gives "".
        /// </summary>
        public static string Trim(string s)
        {
            if (s == null) return string.Empty;
            return s.Trim(' ', '\r', '\n', '\t', (char)0);
        }

        /// <summary>
        /// At most maxLength characters; a longer text is cut and ends in "...".
        /// </summary>
        public static string GetFrontWithDots(this string s, int maxLength = 100)
        {
            if (string.IsNullOrEmpty(s) || s.Length <= maxLength) return s ?? string.Empty;
            return s.Substring(0, Math.Max(0, maxLength - 3)) + "...";
        }

        /// <summary>
        /// Line breaks and tabs become single spaces.
        /// </summary>
        public static string ToSingleLine(string s)
        {
            if (s == null) return string.Empty;
            return s.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');
        }

        /// <summary>
        /// Line breaks written as "\r" and "\n", so a text stays on one log line and its breaks can
        /// still be seen.
        /// </summary>
        public static string ToFakeSingleLine(this string s)
        {
            if (s == null) return string.Empty;
            return s.Replace("\r", "\\r").Replace("\n", "\\n");
        }

        public static string[] SplitToLines(string s)
        {
            if (string.IsNullOrEmpty(s)) return new string[0];
            return s.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        }

        /// <summary>
        /// The text in pieces of at most the given length.
        /// </summary>
        public static List<string> SplitToSize(string s, int size)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(s) || size <= 0)
            {
                if (!string.IsNullOrEmpty(s)) result.Add(s);
                return result;
            }
            for (int i = 0; i < s.Length; i += size) result.Add(s.Substring(i, Math.Min(size, s.Length - i)));
            return result;
        }

        public static List<string> Split(string s, int size)
        {
            return SplitToSize(s, size);
        }

        public static string StringArrToString(string[] values)
        {
            return values == null ? string.Empty : string.Join(",", values);
        }

        /// <summary>
        /// Characters below the space (except CR, LF and tab) become '.'.
        /// </summary>
        public static string CleanNonReadable(string s)
        {
            if (s == null) return string.Empty;
            var sb = new StringBuilder(s.Length);
            foreach (char c in s) sb.Append(c < ' ' && c != '\r' && c != '\n' && c != '\t' ? '.' : c);
            return sb.ToString();
        }

        public static string UcFirst(string s)
        {
            if (string.IsNullOrEmpty(s)) return s ?? string.Empty;
            return char.ToUpperInvariant(s[0]) + s.Substring(1);
        }

        /// <summary>
        /// "Connection" gives "connection"; an all-capitals word such as "SMS" is kept.
        /// </summary>
        public static string LcFirstIfNotAllCaps(string s)
        {
            if (string.IsNullOrEmpty(s)) return s ?? string.Empty;
            string word = s.Split(' ')[0];
            if (word.Length > 1 && word.All(c => !char.IsLetter(c) || char.IsUpper(c))) return s;
            return char.ToLowerInvariant(s[0]) + s.Substring(1);
        }

        /// <summary>
        /// "SmsConnection" gives "sms connection"; runs of capitals such as "SMS" are kept together.
        /// </summary>
        public static string LcFirstAndSeparateByUc(string s)
        {
            if (string.IsNullOrEmpty(s)) return s ?? string.Empty;
            string spaced = Regex.Replace(s, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
            return LcFirstIfNotAllCaps(spaced);
        }

        public static string ToLettersAndNumbersOnly(string s)
        {
            if (s == null) return string.Empty;
            return new string(s.Where(char.IsLetterOrDigit).ToArray());
        }

        /// <summary>
        /// Characters not allowed in file names become '_'.
        /// </summary>
        public static string ToFileName(this string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            char[] invalid = System.IO.Path.GetInvalidFileNameChars();
            var sb = new StringBuilder(s.Length);
            foreach (char c in s) sb.Append(invalid.Contains(c) || c == ':' || c == '*' || c == '?' ? '_' : c);
            return sb.ToString();
        }

        public static string MakeValidFileName(string s)
        {
            return ToFileName(s).Replace(' ', '_');
        }

        public static string PathCombine(string path1, string path2)
        {
            return System.IO.Path.Combine(path1 ?? string.Empty, path2 ?? string.Empty);
        }

        /// <summary>
        /// Wildcard match ignoring case: '*' stands for any text, '?' for one character. A pattern
        /// enclosed in slashes ("/.*word.*/") is a regular expression the whole text must match.
        /// </summary>
        public static bool PatternMatch(string pattern, string text)
        {
            if (pattern == null || text == null) return false;
            string regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            if (pattern.Length > 1 && pattern.StartsWith("/") && pattern.EndsWith("/")) regex = "^(?:" + pattern.Substring(1, pattern.Length - 2) + ")$";
            return Regex.IsMatch(text, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        public static bool IsEmail2(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return false;
            return Regex.IsMatch(s.Trim(), "^[^@\\s]+@[^@\\s]+$");
        }

        /// <summary>
        /// The digits of a phone number, with a leading '+' kept.
        /// </summary>
        public static string ToPhoneNumber(this string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            string trimmed = s.Trim();
            string digits = new string(trimmed.Where(char.IsDigit).ToArray());
            return trimmed.StartsWith("+") ? "+" + digits : digits;
        }

        #endregion

        #region HTML and URL

        public static string UrlEncode(this string s)
        {
            return s == null ? string.Empty : HttpUtility.UrlEncode(s);
        }

        public static string UrlEncode(string s, Encoding encoding)
        {
            return s == null ? string.Empty : HttpUtility.UrlEncode(s, encoding ?? Encoding.UTF8);
        }

        public static string UrlDecode(string s)
        {
            return s == null ? string.Empty : HttpUtility.UrlDecode(s);
        }

        /// <summary>
        /// The text with &amp;, &lt;, &gt; and quotes encoded; line breaks become &lt;br&gt; unless
        /// convertNewLines is false.
        /// </summary>
        public static string HtmlSpecialChars(string s, bool convertNewLines = true)
        {
            if (s == null) return string.Empty;
            string encoded = System.Net.WebUtility.HtmlEncode(s);
            return convertNewLines ? encoded.Replace("\r\n", "<br>").Replace("\n", "<br>") : encoded;
        }

        /// <summary>
        /// The angle brackets encoded, so the text cannot open a tag.
        /// </summary>
        public static string HtmlTagSafe(string s)
        {
            if (s == null) return string.Empty;
            return s.Replace("<", "&lt;").Replace(">", "&gt;");
        }

        public static string HTMLRemoveTags(this string s)
        {
            if (s == null) return string.Empty;
            return Regex.Replace(s, "<[^>]*>", string.Empty);
        }

        /// <summary>
        /// Whitespace between tags removed and other runs of whitespace made one space.
        /// </summary>
        public static string MinifyHTML(string s)
        {
            if (s == null) return string.Empty;
            string result = Regex.Replace(s, ">\\s+<", "><");
            return Regex.Replace(result, "[ \\t\\r\\n]{2,}", " ");
        }

        #endregion

        #region Addresses

        /// <summary>
        /// "user@domain/station" gives "user".
        /// </summary>
        public static string GetUsername(string address)
        {
            GetUsernameAndDomainAndStation(address, out string username, out _, out _);
            return username;
        }

        public static string GetDomain(string address)
        {
            GetUsernameAndDomainAndStation(address, out _, out string domain, out _);
            return domain;
        }

        public static void GetUsernameAndDomain(string address, out string username, out string domain)
        {
            GetUsernameAndDomainAndStation(address, out username, out domain, out _);
        }

        /// <summary>
        /// Splits "user@domain/station"; the parts missing are empty.
        /// </summary>
        public static void GetUsernameAndDomainAndStation(string address, out string username, out string domain, out string station)
        {
            GetUsernameAndDomainAndStationAndAddress(address, out username, out domain, out station, out _, out _);
        }

        /// <summary>
        /// Splits "user@domain/station:address"; the station may also follow a second '@'
        /// ("user@domain@station"). isDomainUsed tells whether an '@' was given.
        /// </summary>
        public static void GetUsernameAndDomainAndStationAndAddress(string text, out string username, out string domain, out string station, out string address, out bool isDomainUsed)
        {
            username = domain = station = address = string.Empty;
            isDomainUsed = false;
            if (string.IsNullOrEmpty(text)) return;

            string rest = text;
            int colon = rest.IndexOf(':');
            if (colon >= 0)
            {
                address = rest.Substring(colon + 1);
                rest = rest.Substring(0, colon);
            }
            int slash = rest.IndexOf('/');
            if (slash >= 0)
            {
                station = rest.Substring(slash + 1);
                rest = rest.Substring(0, slash);
            }
            int at = rest.IndexOf('@');
            if (at >= 0)
            {
                isDomainUsed = true;
                domain = rest.Substring(at + 1);
                rest = rest.Substring(0, at);
                int stationAt = domain.IndexOf('@');
                if (stationAt >= 0)
                {
                    station = domain.Substring(stationAt + 1);
                    domain = domain.Substring(0, stationAt);
                }
            }
            username = rest;
        }

        /// <summary>
        /// "user@domain" gives "user@localhost".
        /// </summary>
        public static string changedomainToLocalhost(string address)
        {
            GetUsernameAndDomain(address, out string username, out _);
            return username + "@localhost";
        }

        #endregion

        #region Numbers and booleans

        public static string BoolToStringTrueFalse(bool value)
        {
            return value ? "true" : "false";
        }

        public static bool StringToBoolTrueFalse(string s)
        {
            return string.Equals(s?.Trim(), "true", StringComparison.OrdinalIgnoreCase);
        }

        public static string FromDoubleInvariant(this double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static double ToDoubleInvariant(this string s)
        {
            return TryToDoubleInvariant(s, out double value) ? value : 0;
        }

        /// <summary>
        /// Accepts both '.' and ',' as the decimal mark.
        /// </summary>
        public static bool TryToDoubleInvariant(this string s, out double value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(s)) return false;
            return double.TryParse(s.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public static int ToInt(OzColor color)
        {
            return color.ToArgb();
        }

        /// <summary>
        /// The whole number the text holds (spaces around it allowed); 0 when it holds none.
        /// </summary>
        public static int ToInt(string s)
        {
            int value;
            return s != null && int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        #endregion

        #region Bytes

        /// <summary>
        /// One byte per character (the low 8 bits).
        /// </summary>
        public static byte[] StringToByteArray(string s)
        {
            if (s == null) return new byte[0];
            var bytes = new byte[s.Length];
            for (int i = 0; i < s.Length; i++) bytes[i] = (byte)s[i];
            return bytes;
        }

        /// <summary>
        /// One character per byte.
        /// </summary>
        public static string ByteArrayToString(byte[] bytes)
        {
            if (bytes == null) return string.Empty;
            var sb = new StringBuilder(bytes.Length);
            foreach (byte b in bytes) sb.Append((char)b);
            return sb.ToString();
        }

        public static byte[] GetBytesIter(string s)
        {
            return StringToByteArray(s);
        }

        public static string GetStringIter(byte[] bytes, int length)
        {
            if (bytes == null) return string.Empty;
            var sb = new StringBuilder(length);
            for (int i = 0; i < length && i < bytes.Length; i++) sb.Append((char)bytes[i]);
            return sb.ToString();
        }

        /// <summary>
        /// The value in count bytes, most significant first (network order).
        /// </summary>
        public static byte[] GetBytes(uint value, int count)
        {
            var bytes = new byte[count];
            for (int i = count - 1; i >= 0; i--)
            {
                bytes[i] = (byte)(value & 0xff);
                value >>= 8;
            }
            return bytes;
        }

        public static byte[] GetByteArraySubstring(byte[] bytes, int start, int length)
        {
            var result = new byte[length];
            Buffer.BlockCopy(bytes, start, result, 0, length);
            return result;
        }

        public static byte[] ConcatByteArrays(params byte[][] arrays)
        {
            return ConcatByteArrays((IEnumerable<byte[]>)arrays);
        }

        public static byte[] ConcatByteArrays(IEnumerable<byte[]> arrays)
        {
            return arrays.Where(a => a != null).SelectMany(a => a).ToArray();
        }

        public static List<byte[]> ByteSplit(byte[] bytes, int size)
        {
            var result = new List<byte[]>();
            for (int i = 0; i < bytes.Length; i += size) result.Add(GetByteArraySubstring(bytes, i, Math.Min(size, bytes.Length - i)));
            return result;
        }

        /// <summary>
        /// Two hex digits per character (its low byte), e.g. "AB" gives "4142".
        /// </summary>
        public static string ToHexString(string s)
        {
            return s == null ? string.Empty : Convert.ToHexString(StringToByteArray(s));
        }

        public static string ToHexString(this byte[] bytes)
        {
            return bytes == null ? string.Empty : Convert.ToHexString(bytes);
        }

        /// <summary>
        /// Two hex digits, e.g. 0x34 gives "34".
        /// </summary>
        public static string ToHexString(byte b)
        {
            return b.ToString("X2", CultureInfo.InvariantCulture);
        }

        public static int FromHexByte(string hex)
        {
            return int.TryParse(hex?.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int value) ? value : 0;
        }

        public static byte[] FromHexStringToBytes(string hex)
        {
            if (string.IsNullOrEmpty(hex)) return new byte[0];
            return Convert.FromHexString(hex.Trim());
        }

        public static byte[] FromHexStringFast(string hex)
        {
            return FromHexStringToBytes(hex);
        }

        public static string EncodeToBase64String(string s)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s ?? string.Empty));
        }

        /// <summary>
        /// Base64 of the UTF-8 bytes, so every character survives the round trip.
        /// </summary>
        public static string EncodeToBase64StringNoLoss(this string s)
        {
            return EncodeToBase64String(s);
        }

        public static string DecodeFromBase64String(this string s)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(s ?? string.Empty));
        }

        #endregion
    }
}
