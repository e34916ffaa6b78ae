using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using PhoneNumbers;

namespace Ozeki
{
    /// <summary>
    /// The rest of the string helpers: taking values off the front of a text (protocol parsers
    /// such as IMAP and the SMS PDU decoders), addresses with stations, host and port parts,
    /// phone numbers, sizes, bytes and checks.
    /// </summary>
    public static partial class CyneTraStrings
    {
        /// <summary>
        /// How ReadableFileSize writes a size given in bytes: Byte starts at bytes ("512 bytes"),
        /// KB starts at kilobytes ("0.5 KB"); both count 1024 to the next unit. SIMultiplyer
        /// counts 1000 to the next unit ("1.5 GB" for 1 500 000 000 bytes).
        /// </summary>
        public enum SizeUnit
        {
            Byte,
            KB,
            SIMultiplyer
        }

        private const string PasswordSymbols = "!@#$%^&*()-_=+[]{};:,.?";

        #region Texts

        /// <summary>
        /// At most maxLength characters from the front; null gives "".
        /// </summary>
        public static string Substring(string s, int maxLength)
        {
            if (s == null) return string.Empty;
            return s.Length <= maxLength ? s : s.Substring(0, Math.Max(0, maxLength));
        }

        /// <summary>
        /// At most maxLength characters from the front; with withDots a longer text ends in
        /// "..." within the same length.
        /// </summary>
        public static string GetFront(this string s, int maxLength = 100, bool withDots = false)
        {
            if (withDots) return GetFrontWithDots(s, maxLength);
            return Substring(s, maxLength);
        }

        /// <summary>
        /// The text before the first separator; the whole text when it has none.
        /// </summary>
        public static string GetFront(this string s, string separator)
        {
            if (s == null) return string.Empty;
            int i = string.IsNullOrEmpty(separator) ? -1 : s.IndexOf(separator, StringComparison.Ordinal);
            return i < 0 ? s : s.Substring(0, i);
        }

        /// <summary>
        /// The last count characters.
        /// </summary>
        public static string Tail(string s, int count)
        {
            if (s == null) return string.Empty;
            return s.Length <= count ? s : s.Substring(s.Length - count);
        }

        public static string ReplaceFirst(this string s, string oldValue, string newValue)
        {
            if (string.IsNullOrEmpty(s) || string.IsNullOrEmpty(oldValue)) return s ?? string.Empty;
            int i = s.IndexOf(oldValue, StringComparison.Ordinal);
            return i < 0 ? s : s.Substring(0, i) + newValue + s.Substring(i + oldValue.Length);
        }

        public static string RemoveWhitespace(string s)
        {
            if (s == null) return string.Empty;
            return new string(s.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }

        /// <summary>
        /// The text unchanged: the encoder to pass where no encoding is wanted.
        /// </summary>
        public static string ReturnIt(this string s)
        {
            return s;
        }

        public static string NullIfWhiteSpace(this string s)
        {
            return string.IsNullOrWhiteSpace(s) ? null : s;
        }

        public static string ReplaceIfWhiteSpace(this string s, string replacement)
        {
            return string.IsNullOrWhiteSpace(s) ? replacement : s;
        }

        /// <summary>
        /// The text for inside an SQL string literal: each ' doubled.
        /// </summary>
        public static string SQLEscape(string s)
        {
            return s == null ? string.Empty : s.Replace("'", "''");
        }

        public static bool IsNullOrEmptyOrWhitespace(string s)
        {
            return string.IsNullOrWhiteSpace(s);
        }

        public static string JoinFromList(string separator, IEnumerable<string> values)
        {
            return values == null ? string.Empty : string.Join(separator, values);
        }

        /// <summary>
        /// Trailing NUL characters cut (e.g. a C string read from a PDU).
        /// </summary>
        public static string ChopTrailingZero(string s)
        {
            return s == null ? string.Empty : s.TrimEnd('\0');
        }

        /// <summary>
        /// Characters above U+00FF removed, so the text fits a single-byte (Latin-1) code page.
        /// </summary>
        public static string CleanUnicode(string s)
        {
            if (s == null) return string.Empty;
            return new string(s.Where(c => c <= '\u00FF').ToArray());
        }

        /// <summary>
        /// The digits in groups of three from the right, e.g. "123456789" with "-" gives
        /// "123-456-789".
        /// </summary>
        public static string ToThousandGroups(string digits, string separator)
        {
            if (string.IsNullOrEmpty(digits)) return string.Empty;
            var sb = new StringBuilder();
            int first = digits.Length % 3;
            if (first > 0) sb.Append(digits, 0, first);
            for (int i = first; i < digits.Length; i += 3)
            {
                if (sb.Length > 0) sb.Append(separator);
                sb.Append(digits, i, 3);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Entries separated by ';', trimmed, empty ones left out, e.g. "a@x.com; b@y.com;" gives
        /// ["a@x.com", "b@y.com"]. Null gives an empty list.
        /// </summary>
        public static List<string> GetSemicolonSeparatedValues(string s)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(s)) return result;
            foreach (string part in s.Split(';'))
            {
                string value = part.Trim();
                if (value.Length > 0) result.Add(value);
            }
            return result;
        }

        /// <summary>
        /// The text without one pair of double quotes around it: "\"INBOX\"" gives "INBOX".
        /// </summary>
        public static string GetWithoutSurroundingQuotes(string s)
        {
            if (s == null) return string.Empty;
            string t = s.Trim();
            if (t.Length >= 2 && t[0] == '"' && t[t.Length - 1] == '"') return t.Substring(1, t.Length - 2);
            return t;
        }

        /// <summary>
        /// Pieces of a command line: separated by spaces, a part in double quotes kept whole with
        /// its quotes. At most maxCount pieces are returned; the rest is left out.
        /// "\"C:\\My App\\a.exe\" -x 1" gives ["\"C:\\My App\\a.exe\"", "-x", "1"].
        /// </summary>
        public static string[] ParseArguments(string commandLine, int maxCount)
        {
            var result = new List<string>();
            if (string.IsNullOrWhiteSpace(commandLine)) return result.ToArray();
            var current = new StringBuilder();
            bool inQuotes = false;
            foreach (char c in commandLine)
            {
                if (c == '"') inQuotes = !inQuotes;
                if (char.IsWhiteSpace(c) && !inQuotes)
                {
                    if (current.Length > 0)
                    {
                        result.Add(current.ToString());
                        current.Clear();
                        if (result.Count >= maxCount) return result.ToArray();
                    }
                    continue;
                }
                current.Append(c);
            }
            if (current.Length > 0 && result.Count < maxCount) result.Add(current.ToString());
            return result.ToArray();
        }

        /// <summary>
        /// The first place where any of the words appears, and that word; -1 and null when none
        /// does. Of two words at the same place the longer is taken.
        /// </summary>
        public static int IndexOfAny(string text, IEnumerable<string> words, out string found)
        {
            found = null;
            int best = -1;
            if (string.IsNullOrEmpty(text) || words == null) return -1;
            foreach (string word in words)
            {
                if (string.IsNullOrEmpty(word)) continue;
                int i = text.IndexOf(word, StringComparison.Ordinal);
                if (i < 0) continue;
                if (best < 0 || i < best || (i == best && word.Length > found.Length))
                {
                    best = i;
                    found = word;
                }
            }
            return best;
        }

        public static string StreamToString(Stream stream, bool closeStream)
        {
            if (stream == null) return string.Empty;
            var reader = new StreamReader(stream, Encoding.UTF8);
            string text = reader.ReadToEnd();
            if (closeStream) reader.Dispose();
            return text;
        }

        #endregion

        #region Taking values from the front of a text

        /// <summary>
        /// Removes and returns the first character; '\0' when the text is empty.
        /// </summary>
        public static char ChopChar(ref string s)
        {
            if (string.IsNullOrEmpty(s)) return '\0';
            char c = s[0];
            s = s.Substring(1);
            return c;
        }

        /// <summary>
        /// Removes and returns the first count characters (one byte each in a PDU text); fewer
        /// when the text is shorter.
        /// </summary>
        public static string ChopFront(ref string s, int count)
        {
            if (s == null) return string.Empty;
            count = Math.Max(0, Math.Min(count, s.Length));
            string head = s.Substring(0, count);
            s = s.Substring(count);
            return head;
        }

        public static string ChopBytes(ref string s, int count)
        {
            return ChopFront(ref s, count);
        }

        /// <summary>
        /// Removes and returns the text before the first separator; the separator goes too.
        /// Without a separator the whole text is returned and s becomes "".
        /// </summary>
        public static string ChopFront(ref string s, string separator)
        {
            if (s == null) return string.Empty;
            int i = string.IsNullOrEmpty(separator) ? -1 : s.IndexOf(separator, StringComparison.Ordinal);
            string head;
            if (i < 0)
            {
                head = s;
                s = string.Empty;
            }
            else
            {
                head = s.Substring(0, i);
                s = s.Substring(i + separator.Length);
            }
            return head;
        }

        public static string Splithead(char separator, ref string s)
        {
            return ChopFront(ref s, separator.ToString());
        }

        /// <summary>
        /// Removes and returns the next value of a command line. Leading whitespace is skipped.
        /// A value that starts with open runs to the closing character (close, or open again
        /// when close is '\0') and is returned without them, e.g. "\"My Folder\" (x)" gives
        /// "My Folder" and leaves " (x)"; "(a b) c" with '(' and ')' gives "a b". Any other value
        /// runs to the next space. Nothing left gives "".
        /// </summary>
        public static string ChopQuotedVar(ref string s, char open, char close = '\0')
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                s = string.Empty;
                return string.Empty;
            }
            if (close == '\0') close = open;
            string t = s.TrimStart();
            string value;
            if (t[0] == open)
            {
                int end = t.IndexOf(close, 1);
                if (end < 0)
                {
                    value = t.Substring(1);
                    s = string.Empty;
                }
                else
                {
                    value = t.Substring(1, end - 1);
                    s = t.Substring(end + 1);
                }
                return value;
            }
            int space = t.IndexOf(' ');
            if (space < 0)
            {
                s = string.Empty;
                return t;
            }
            s = t.Substring(space);
            return t.Substring(0, space);
        }

        #endregion

        #region Addresses, hosts and URLs

        /// <summary>
        /// The station of "user@domain@station" (or "user@domain/station"); "" when none is given.
        /// </summary>
        public static string GetStation(string address)
        {
            GetUsernameAndDomainAndStation(address, out _, out _, out string station);
            return station;
        }

        /// <summary>
        /// The hash part of a station ID, the part before the first '_': "1a2b3c4d_OZEKI_10" gives
        /// "1a2b3c4d".
        /// </summary>
        public static string GetStationShort(string stationID)
        {
            if (string.IsNullOrEmpty(stationID)) return string.Empty;
            int i = stationID.IndexOf('_');
            return i > 0 ? stationID.Substring(0, i) : stationID;
        }

        /// <summary>
        /// "user@domain@station" gives "user@domain"; without a domain the user alone.
        /// </summary>
        public static string GetUsernameAndDomainWithoutStation(string address)
        {
            GetUsernameAndDomainAndStation(address, out string username, out string domain, out _);
            return string.IsNullOrEmpty(domain) ? username : username + "@" + domain;
        }

        /// <summary>
        /// Splits "user@domain@station" into the connection ID "user@domain" and the station.
        /// </summary>
        public static void GetConnectionIDAndStation(string address, out string connectionID, out string station)
        {
            connectionID = GetUsernameAndDomainWithoutStation(address);
            station = GetStation(address);
        }

        /// <summary>
        /// Splits a friend ID as written by OzFriend: "\"Name &lt;Type,Nice&gt;\" user@domain@station
        /// (address)", where the name, the type names and the address are optional; an address in
        /// square brackets instead of parentheses is a required one.
        /// </summary>
        public static void GetTypeNameAndNicenameAndUsernameAndDomainAndStationAndAddress(string friendID, out string typeName, out string typeNameNice, out string name, out string username, out string domain, out string station, out string address, out bool addressRequired)
        {
            typeName = typeNameNice = name = address = string.Empty;
            addressRequired = false;
            string rest = (friendID ?? string.Empty).Trim();

            if (rest.StartsWith("\""))
            {
                int endQuote = rest.IndexOf('"', 1);
                string quoted = endQuote < 0 ? rest.Substring(1) : rest.Substring(1, endQuote - 1);
                rest = endQuote < 0 ? string.Empty : rest.Substring(endQuote + 1).Trim();
                int lt = quoted.IndexOf('<');
                int gt = quoted.IndexOf('>', Math.Max(lt, 0));
                if (lt >= 0 && gt > lt)
                {
                    string types = quoted.Substring(lt + 1, gt - lt - 1);
                    int comma = types.IndexOf(',');
                    typeName = comma < 0 ? types : types.Substring(0, comma);
                    typeNameNice = comma < 0 ? string.Empty : types.Substring(comma + 1);
                    quoted = quoted.Substring(0, lt);
                }
                name = quoted.Trim();
            }

            int open = rest.IndexOfAny(new[] { '(', '[' });
            if (open >= 0)
            {
                addressRequired = rest[open] == '[';
                int close = rest.IndexOf(addressRequired ? ']' : ')', open + 1);
                address = close < 0 ? rest.Substring(open + 1) : rest.Substring(open + 1, close - open - 1);
                rest = rest.Substring(0, open).Trim();
            }
            GetUsernameAndDomainAndStation(rest, out username, out domain, out station);
        }

        /// <summary>
        /// "user@localhost" gives "user@domain" (a station is kept); an address without a domain
        /// gets it when addIfMissing is set. Other domains stay.
        /// </summary>
        public static string changeLocalhostToDomain(string address, string domain, bool addIfMissing)
        {
            GetUsernameAndDomainAndStation(address, out string username, out string oldDomain, out string station);
            if (oldDomain == "localhost" || (oldDomain.Length == 0 && addIfMissing)) oldDomain = domain;
            string result = oldDomain.Length == 0 ? username : username + "@" + oldDomain;
            return station.Length == 0 ? result : result + "@" + station;
        }

        /// <summary>
        /// The URL ready for one more parameter: it ends in '?' or '&amp;'.
        /// "http://h/a" gives "http://h/a?", "http://h/a?x=1" gives "http://h/a?x=1&amp;".
        /// </summary>
        public static string AppendUrlParam(string url)
        {
            if (string.IsNullOrEmpty(url)) return "?";
            if (url.EndsWith("?") || url.EndsWith("&")) return url;
            return url + (url.Contains('?') ? "&" : "?");
        }

        /// <summary>
        /// The text with the tail added to its end ("AT" and "\r\n" give "AT\r\n"); null counts as empty.
        /// </summary>
        public static string Append(string s, string tail)
        {
            return (s ?? string.Empty) + tail;
        }

        public static string RemoveTailSlash(string s)
        {
            return s == null ? string.Empty : s.TrimEnd('/', '\\');
        }

        /// <summary>
        /// Splits "host:port" ("[::1]:80" for IPv6); port is 0 when none is given.
        /// </summary>
        public static void GetHostPort(string endpoint, out string host, out int port)
        {
            splitHostPort(endpoint, out host, out string portText);
            int.TryParse(portText, NumberStyles.Integer, CultureInfo.InvariantCulture, out port);
        }

        /// <summary>
        /// The host of "host:port".
        /// </summary>
        public static string GetHost(string endpoint)
        {
            splitHostPort(endpoint, out string host, out _);
            return host;
        }

        /// <summary>
        /// Splits "protocol://host:port/path"; the protocol, the port and the path are optional
        /// and "" when missing.
        /// </summary>
        public static void GetProtocolHostPort(string url, out string protocol, out string host, out string port)
        {
            splitUrl(url, out protocol, out string authority, out _);
            splitHostPort(authority, out host, out port);
        }

        /// <summary>
        /// Splits "protocol://host:port/path" into the protocol, the host (without the port) and
        /// the path (from its '/').
        /// </summary>
        public static void GetProtocolHostPath(string url, out string protocol, out string host, out string path)
        {
            splitUrl(url, out protocol, out string authority, out path);
            splitHostPort(authority, out host, out _);
        }

        private static void splitUrl(string url, out string protocol, out string authority, out string path)
        {
            protocol = path = string.Empty;
            string rest = (url ?? string.Empty).Trim();
            int scheme = rest.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
            {
                protocol = rest.Substring(0, scheme);
                rest = rest.Substring(scheme + 3);
            }
            int slash = rest.IndexOf('/');
            if (slash >= 0)
            {
                path = rest.Substring(slash);
                rest = rest.Substring(0, slash);
            }
            authority = rest;
        }

        private static void splitHostPort(string endpoint, out string host, out string port)
        {
            host = port = string.Empty;
            if (string.IsNullOrEmpty(endpoint)) return;
            string text = endpoint.Trim();
            if (text.StartsWith("["))
            {
                int end = text.IndexOf(']');
                host = end < 0 ? text.Substring(1) : text.Substring(1, end - 1);
                if (end >= 0 && end + 1 < text.Length && text[end + 1] == ':') port = text.Substring(end + 2);
                return;
            }
            int colon = text.IndexOf(':');
            if (colon < 0 || colon != text.LastIndexOf(':'))
            {
                host = text;
                return;
            }
            host = text.Substring(0, colon);
            port = text.Substring(colon + 1);
        }

        /// <summary>
        /// The parameters of a query ("a=1&amp;b=2", or a whole URL with '?'), decoded with the
        /// encoding; a key given twice keeps its last value.
        /// </summary>
        public static void QueryStringToDictionary(string query, out Dictionary<string, string> result, Encoding encoding)
        {
            result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(query)) return;
            int q = query.IndexOf('?');
            if (q >= 0) query = query.Substring(q + 1);
            foreach (string pair in query.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
                result[HttpUtility.UrlDecode(key, encoding ?? Encoding.UTF8)] = HttpUtility.UrlDecode(value, encoding ?? Encoding.UTF8);
            }
        }

        /// <summary>
        /// "a=1&amp;b=x%20y" from the collection, names and values URL-encoded.
        /// </summary>
        public static string NameValueCollectionToQueryString(NameValueCollection values)
        {
            if (values == null) return string.Empty;
            var parts = new List<string>();
            foreach (string key in values.AllKeys)
            {
                string[] all = values.GetValues(key) ?? new string[] { string.Empty };
                foreach (string value in all) parts.Add(UrlEncode(key) + "=" + UrlEncode(value));
            }
            return string.Join("&", parts);
        }

        /// <summary>
        /// The collection as a dictionary; a name with several values keeps the first. The
        /// values are the decoded ones the collection holds.
        /// </summary>
        public static Dictionary<string, string> SimplifyNameValueCollection(NameValueCollection values, Encoding encoding)
        {
            var result = new Dictionary<string, string>();
            if (values == null) return result;
            foreach (string key in values.AllKeys)
            {
                if (key == null || result.ContainsKey(key)) continue;
                string[] all = values.GetValues(key);
                result[key] = all == null || all.Length == 0 ? string.Empty : all[0];
            }
            return result;
        }

        #endregion

        #region Checks

        public static bool IsDigitsOnly(string s)
        {
            return !string.IsNullOrEmpty(s) && s.All(c => c >= '0' && c <= '9');
        }

        /// <summary>
        /// A whole or decimal number ("12", "-3.5").
        /// </summary>
        public static bool IsNumber(string s)
        {
            return !string.IsNullOrWhiteSpace(s) && double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }

        public static bool IsHexString(string s)
        {
            return !string.IsNullOrEmpty(s) && s.All(Uri.IsHexDigit);
        }

        /// <summary>
        /// 32 hex characters, the form md5 gives.
        /// </summary>
        public static bool IsMd5(string s)
        {
            return s != null && s.Length == 32 && IsHexString(s);
        }

        /// <summary>
        /// An IPv4 address in dotted form ("192.168.1.10") or an IPv6 address.
        /// </summary>
        public static bool IsValidIP(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return false;
            if (!IPAddress.TryParse(s.Trim(), out IPAddress ip)) return false;
            return ip.AddressFamily == AddressFamily.InterNetworkV6 || Regex.IsMatch(s.Trim(), "^\\d{1,3}(\\.\\d{1,3}){3}$");
        }

        public static bool IsValidHostnameOrIP(string s)
        {
            if (IsValidIP(s)) return true;
            return !string.IsNullOrWhiteSpace(s) && Uri.CheckHostName(s.Trim()) == UriHostNameType.Dns;
        }

        /// <summary>
        /// A loopback, private (10/8, 172.16/12, 192.168/16), link-local or IPv6 unique-local
        /// address: one that is not reachable from the internet.
        /// </summary>
        public static bool IsLocalIP(string s)
        {
            if (string.IsNullOrWhiteSpace(s) || !IPAddress.TryParse(s.Trim(), out IPAddress ip)) return false;
            if (IPAddress.IsLoopback(ip)) return true;
            if (ip.AddressFamily == AddressFamily.InterNetworkV6)
                return ip.IsIPv6LinkLocal || ip.IsIPv6SiteLocal || ip.IsIPv6UniqueLocal;
            byte[] b = ip.GetAddressBytes();
            return b[0] == 10 || (b[0] == 172 && b[1] >= 16 && b[1] <= 31) || (b[0] == 192 && b[1] == 168) || (b[0] == 169 && b[1] == 254);
        }

        /// <summary>
        /// An absolute http, https or ftp URL.
        /// </summary>
        public static bool IsUrl(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return false;
            return Uri.TryCreate(s.Trim(), UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFtp);
        }

        /// <summary>
        /// A phone number as SMS addressing takes it: an optional '+' and 3 to 20 digits
        /// ("+36201234567", "0036201234567", "1234"); letters, spaces or signs make it none.
        /// </summary>
        public static bool isPhoneNumber(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            return Regex.IsMatch(s, "^\\+?[0-9]{3,20}$");
        }

        /// <summary>
        /// A phone number in international form ("+" or "00" and the country prefix) that is a
        /// valid number of its country.
        /// </summary>
        public static bool isPhoneNumberInternational(string s)
        {
            if (!isPhoneNumber(s)) return false;
            string text = s.StartsWith("00") ? "+" + s.Substring(2) : s;
            if (!text.StartsWith("+")) return false;
            try
            {
                var util = PhoneNumberUtil.GetInstance();
                return util.IsValidNumber(util.Parse(text, null));
            }
            catch (NumberParseException)
            {
                return false;
            }
        }

        #endregion

        #region Numbers, booleans and sizes

        public static int BoolToInt(bool value)
        {
            return value ? 1 : 0;
        }

        public static bool IntToBool(int value)
        {
            return value != 0;
        }

        public static string BoolToStringOnOff(bool value)
        {
            return value ? "on" : "off";
        }

        public static bool StringToBoolOnOff(string s)
        {
            return string.Equals(s?.Trim(), "on", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// "true", "yes", "on" and "1" (any case) are true; anything else is false.
        /// </summary>
        public static bool StringToBoolAll(string s)
        {
            string t = s?.Trim().ToLowerInvariant();
            return t == "true" || t == "yes" || t == "on" || t == "1";
        }

        public static int RandomInt(int maxExclusive)
        {
            return Random.Shared.Next(maxExclusive);
        }

        /// <summary>
        /// A random password of the given length with at least the given number of symbols; the
        /// rest are letters and digits.
        /// </summary>
        public static string RandomPassword(int length = 12, int numberOfNonAlphanumericCharacters = 0)
        {
            var chars = new char[length];
            for (int i = 0; i < length; i++)
                chars[i] = i < numberOfNonAlphanumericCharacters
                    ? PasswordSymbols[RandomNumberGenerator.GetInt32(PasswordSymbols.Length)]
                    : RandomChars[RandomNumberGenerator.GetInt32(RandomChars.Length)];
            RandomNumberGenerator.Shuffle<char>(chars);
            return new string(chars);
        }

        /// <summary>
        /// A size in bytes for people: "512 bytes", "1.5 KB", "2.25 GB" (see SizeUnit).
        /// </summary>
        public static string ReadableFileSize(ulong bytes, SizeUnit unit = SizeUnit.Byte)
        {
            return ReadableFileSize(bytes > long.MaxValue ? long.MaxValue : (long)bytes, unit);
        }

        public static string ReadableFileSize(long bytes, SizeUnit unit = SizeUnit.Byte)
        {
            string[] names = { "bytes", "KB", "MB", "GB", "TB", "PB" };
            double step = unit == SizeUnit.SIMultiplyer ? 1000 : 1024;
            double value = bytes;
            int i = 0;
            if (unit == SizeUnit.KB)
            {
                value /= step;
                i = 1;
            }
            while (Math.Abs(value) >= step && i < names.Length - 1)
            {
                value /= step;
                i++;
            }
            if (i == 0) return bytes.ToString(CultureInfo.InvariantCulture) + " bytes";
            return value.ToString("0.##", CultureInfo.InvariantCulture) + " " + names[i];
        }

        /// <summary>
        /// Upper-case hex digits of the value, e.g. 255 gives "FF".
        /// </summary>
        public static string OzIntToHex(long value)
        {
            return value.ToString("X", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The low 32 bits of the value in 4 bytes, most significant first.
        /// </summary>
        public static byte[] OzIntToHexBytes(long value)
        {
            return GetBytes((uint)value, 4);
        }

        /// <summary>
        /// CRC-16 (IBM/ARC: polynomial 0x8005 reflected, start 0) of the UTF-8 bytes.
        /// </summary>
        public static int Crc16(string s)
        {
            ushort crc = 0;
            foreach (byte b in Encoding.UTF8.GetBytes(s ?? string.Empty))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        #endregion

        #region Hashes

        /// <summary>
        /// 128 lowercase hex characters of the SHA-512 of the UTF-8 bytes.
        /// </summary>
        public static string sha512(string input)
        {
            return sha512(Encoding.UTF8.GetBytes(input ?? string.Empty));
        }

        public static string sha512(byte[] input)
        {
            return Convert.ToHexString(SHA512.HashData(input ?? new byte[0])).ToLowerInvariant();
        }

        /// <summary>
        /// 64 lowercase hex characters of the SHA-256 of the UTF-8 bytes.
        /// </summary>
        public static string sha256(string input)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input ?? string.Empty))).ToLowerInvariant();
        }

        #endregion

        #region Bytes

        /// <summary>
        /// Two bytes, most significant first.
        /// </summary>
        public static byte[] GetBytes(ushort value)
        {
            return GetBytes(value, 2);
        }

        public static byte[] GetByteArraySubstring(byte[] bytes, int start)
        {
            return GetByteArraySubstring(bytes, start, bytes.Length - start);
        }

        /// <summary>
        /// The 4 bytes of the value in the machine's order (BitConverter), as BytesToInt reads them.
        /// </summary>
        public static byte[] IntToBytes(int value)
        {
            return BitConverter.GetBytes(value);
        }

        public static int BytesToInt(byte[] bytes, int offset = 0)
        {
            return BitConverter.ToInt32(bytes, offset);
        }

        public static byte[] LongToBytes(long value)
        {
            return BitConverter.GetBytes(value);
        }

        public static long BytesToLong(byte[] bytes, int offset = 0)
        {
            return BitConverter.ToInt64(bytes, offset);
        }

        /// <summary>
        /// Reads an int written by IntToBytes at offset and moves offset past it.
        /// </summary>
        public static void ReadInt(byte[] bytes, ref int offset, out int value)
        {
            value = BytesToInt(bytes, offset);
            offset += 4;
        }

        /// <summary>
        /// The parts between the separator bytes, empty parts kept: "\0user\0pass" gives "",
        /// "user" and "pass".
        /// </summary>
        public static List<byte[]> SplitBytes(byte[] bytes, byte separator)
        {
            var result = new List<byte[]>();
            if (bytes == null) return result;
            int start = 0;
            for (int i = 0; i <= bytes.Length; i++)
            {
                if (i < bytes.Length && bytes[i] != separator) continue;
                result.Add(GetByteArraySubstring(bytes, start, i - start));
                start = i + 1;
            }
            return result;
        }

        /// <summary>
        /// The reverse of ToHexString(string): one character per pair of hex digits; a trailing
        /// odd digit and pairs that are no hex are skipped.
        /// </summary>
        public static string FromHexString(string hex)
        {
            return ByteArrayToString(FromHexStringSafe(hex));
        }

        /// <summary>
        /// The bytes of a hex text; a trailing odd digit and pairs that are no hex are skipped.
        /// </summary>
        public static byte[] FromHexStringSafe(string hex)
        {
            var result = new List<byte>();
            if (string.IsNullOrEmpty(hex)) return result.ToArray();
            for (int i = 0; i + 1 < hex.Length; i += 2)
            {
                if (byte.TryParse(hex.AsSpan(i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte b))
                    result.Add(b);
            }
            return result.ToArray();
        }

        /// <summary>
        /// UCS-2 big endian in a byte text: each character becomes two characters, high byte
        /// first ("A" gives "\0A").
        /// </summary>
        public static string String2Ucs2(string s)
        {
            if (s == null) return string.Empty;
            var sb = new StringBuilder(s.Length * 2);
            foreach (char c in s)
            {
                sb.Append((char)(c >> 8));
                sb.Append((char)(c & 0xff));
            }
            return sb.ToString();
        }

        /// <summary>
        /// The reverse of String2Ucs2; an odd last byte is left out.
        /// </summary>
        public static string Ucs2ToString(string s)
        {
            if (s == null) return string.Empty;
            var sb = new StringBuilder(s.Length / 2);
            for (int i = 0; i + 1 < s.Length; i += 2) sb.Append((char)(((s[i] & 0xff) << 8) | (s[i + 1] & 0xff)));
            return sb.ToString();
        }

        public static string GetStringFromUcs2Bytes(byte[] bytes)
        {
            return Ucs2ToString(ByteArrayToString(bytes));
        }

        #endregion

        #region SMS PDU fields

        /// <summary>
        /// A phone number as a GSM 03.40 address: the type byte (0x91 international when the
        /// number starts with '+', otherwise 0x81) and the digits in swapped semi-octets, an odd
        /// last digit padded with F. withDigitCount puts the number of digits in front (the
        /// TP-OA/TP-DA form); without it the caller adds its own length (the SMSC form).
        /// "+3620" gives 04 91 63 02.
        /// </summary>
        public static byte[] EncodePhoneNumber(string number, bool withDigitCount)
        {
            string text = (number ?? string.Empty).Trim();
            bool international = text.StartsWith("+");
            string digits = new string(text.Where(char.IsDigit).ToArray());
            var result = new List<byte>();
            if (withDigitCount) result.Add((byte)digits.Length);
            result.Add((byte)(international ? 0x91 : 0x81));
            for (int i = 0; i < digits.Length; i += 2)
            {
                int low = digits[i] - '0';
                int high = i + 1 < digits.Length ? digits[i + 1] - '0' : 0xF;
                result.Add((byte)((high << 4) | low));
            }
            return result.ToArray();
        }

        /// <summary>
        /// A GSM 03.40 time stamp of 7 swapped semi-octet bytes (year, month, day, hour, minute,
        /// second, zone) as local time of the sender; timeZone is the zone in quarters of an
        /// hour, negative when bit 3 of the zone byte is set.
        /// </summary>
        public static DateTime DecodeDateTime(string octets, out TimeSpan timeZone)
        {
            timeZone = TimeSpan.Zero;
            if (octets == null || octets.Length < 7) return DateTime.MinValue;
            int[] v = new int[6];
            for (int i = 0; i < 6; i++)
            {
                int b = octets[i] & 0xff;
                v[i] = (b & 0x0f) * 10 + (b >> 4);
            }
            int zone = octets[6] & 0xff;
            int quarters = (zone & 0x07) * 10 + (zone >> 4);
            timeZone = TimeSpan.FromMinutes(((zone & 0x08) != 0 ? -quarters : quarters) * 15);
            try
            {
                return new DateTime(2000 + v[0], v[1], v[2], v[3], v[4], v[5]);
            }
            catch (ArgumentOutOfRangeException)
            {
                return DateTime.MinValue;
            }
        }

        #endregion

        #region XML, HTML and mail

        /// <summary>
        /// The text with &amp;, &lt;, &gt;, " and ' written as XML entities.
        /// </summary>
        public static string XmlStringEncode(this string s)
        {
            return s == null ? string.Empty : System.Security.SecurityElement.Escape(s);
        }

        public static bool HTMLTagsPresent(string s)
        {
            return !string.IsNullOrEmpty(s) && Regex.IsMatch(s, "<\\s*/?\\s*[a-zA-Z!][^>]*>");
        }

        /// <summary>
        /// The text of an HTML document: scripts and styles dropped, line breaks for br, p and
        /// div, tags removed and entities decoded.
        /// </summary>
        public static string HTMLToPlainText(string html)
        {
            if (string.IsNullOrEmpty(html)) return string.Empty;
            string s = Regex.Replace(html, "<(script|style)[^>]*>.*?</\\1\\s*>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            s = Regex.Replace(s, "[\\r\\n]+", " ");
            s = Regex.Replace(s, "<\\s*br\\s*/?\\s*>", "\r\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, "<\\s*/\\s*(p|div|tr|h[1-6]|li)\\s*>", "\r\n", RegexOptions.IgnoreCase);
            s = HTMLRemoveTags(s);
            return WebUtility.HtmlDecode(s).Trim();
        }

        /// <summary>
        /// Quoted-printable of the text's bytes in the encoding (RFC 2045). Only letters, digits
        /// and plain punctuation stay as they are; space, '=', '?', '_' and every other byte
        /// become =XX, so the result also fits a "=?charset?Q?...?=" header word. Line breaks of
        /// the text stay; longer lines get soft breaks before 76 characters.
        /// </summary>
        public static string ToQuotedPrintable(string s, Encoding encoding)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            var sb = new StringBuilder();
            string[] lines = s.Replace("\r\n", "\n").Split('\n');
            for (int l = 0; l < lines.Length; l++)
            {
                int lineLength = 0;
                foreach (byte b in (encoding ?? Encoding.UTF8).GetBytes(lines[l]))
                {
                    bool plain = (b >= '0' && b <= '9') || (b >= 'A' && b <= 'Z') || (b >= 'a' && b <= 'z') || "!\"#$%&'()*+,-./:;<>@[]^`{|}~".IndexOf((char)b) >= 0;
                    string piece = plain ? ((char)b).ToString() : "=" + b.ToString("X2");
                    if (lineLength + piece.Length > 75)
                    {
                        sb.Append("=\r\n");
                        lineLength = 0;
                    }
                    sb.Append(piece);
                    lineLength += piece.Length;
                }
                if (l < lines.Length - 1) sb.Append("\r\n");
            }
            return sb.ToString();
        }

        #endregion

        #region Paths

        /// <summary>
        /// The path with '/' and '\' made this system's separator and doubled separators made one.
        /// </summary>
        public static string PreparePath(string path)
        {
            if (string.IsNullOrEmpty(path)) return string.Empty;
            char sep = Path.DirectorySeparatorChar;
            string result = path.Replace('\\', sep).Replace('/', sep);
            string doubled = new string(sep, 2);
            while (result.Contains(doubled)) result = result.Replace(doubled, sep.ToString());
            return result;
        }

        /// <summary>
        /// The full path with "." and ".." resolved, e.g. "a/b/../c" gives the full path of "a/c".
        /// </summary>
        public static string SimplifyPath(string path)
        {
            return Path.GetFullPath(PreparePath(path));
        }

        /// <summary>
        /// The subfolder of dir whose name is the highest version ("10.2.1" above "9.9"); dir
        /// itself when it has none.
        /// </summary>
        public static string GetLatestVersionDir(string dir)
        {
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return dir;
            string best = null;
            Version bestVersion = null;
            foreach (string sub in Directory.GetDirectories(dir))
            {
                string name = Path.GetFileName(sub).TrimStart('v', 'V');
                if (!Version.TryParse(name.Contains('.') ? name : name + ".0", out Version v)) continue;
                if (bestVersion == null || v > bestVersion)
                {
                    bestVersion = v;
                    best = sub;
                }
            }
            return best ?? dir;
        }

        #endregion
    }
}
