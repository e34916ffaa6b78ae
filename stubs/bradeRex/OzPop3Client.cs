// Stand-in for the bradeRex POP3 client and mail parser (not served): the members the POP3 client
// connection (095) and the tree's bradeRex fragments call, handing the work on to MailKit's
// Pop3Client; MimeKit parses the mails and decodes bodies and encoded subjects.
using System.Collections;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using MailKit.Security;
using MimeKit;
using MimeKit.Encodings;
using Ozeki;

namespace bradeRex
{
    public class OzPop3Client
    {
        private readonly OzLogSource _logSource;
        private readonly OzConf_EmailClient_POP3ServerDetails _server;
        private readonly MailKit.Net.Pop3.Pop3Client _client = new MailKit.Net.Pop3.Pop3Client();

        public infoTransferType onDataReceived;
        public infoTransferType onDataSent;
        public infoTransferType onProcessInfo;

        /// <summary>The mail NextEmail loaded last.</summary>
        public ozPop3Message m_pop3Message;

        public OzPop3Client(OzLogSource logSource, OzConf_EmailClient_POP3ServerDetails server)
        {
            _logSource = logSource;
            _server = server;
        }

        public void Connect()
        {
            try
            {
                var security = _server.Security == OzConf_EmailClient_POP3ServerDetails.SecurityType.Ssl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None;
                _client.Connect(_server.Host, _server.Port, security);
                onProcessInfo?.Invoke("Connected to " + _server.Host + ":" + _server.Port);
            }
            catch (Exception ex)
            {
                throw new ozPop3ConnectException(ex.Message, ex);
            }
            try
            {
                onDataSent?.Invoke("'USER " + _server.Username + "'");
                _client.Authenticate(_server.Username, _server.Password);
            }
            catch (Exception ex)
            {
                throw new ozPop3LoginException(ex.Message, ex);
            }
        }

        public void Disconnect()
        {
            if (_client.IsConnected)
                _client.Disconnect(true);
            onProcessInfo?.Invoke("Disconnected");
        }

        /// <summary>The UIDL list as "position uid;" pairs (positions start at 1).</summary>
        public string UIDL
        {
            get
            {
                var uids = _client.GetMessageUids();
                var sb = new StringBuilder();
                for (int i = 0; i < uids.Count; i++)
                    sb.Append(i + 1).Append(' ').Append(uids[i]).Append(';');
                onDataReceived?.Invoke(sb.ToString());
                return sb.ToString();
            }
        }

        /// <summary>Downloads the mail at this position (from 1) into m_pop3Message.</summary>
        public bool NextEmail(long position)
        {
            if (position < 1 || position > _client.Count)
                return false;
            m_pop3Message = new ozPop3Message(true);
            m_pop3Message.Load(_client.GetMessage((int)position - 1));
            return true;
        }

        public bool DeleteEmail(long position)
        {
            if (position < 1 || position > _client.Count)
                return false;
            _client.DeleteMessage((int)position - 1);
            return true;
        }

        public string From => m_pop3Message?.From;
        public string Subject => m_pop3Message?.Subject;
        public string Body => m_pop3Message?.Body;
        public string BodyContentType => m_pop3Message?.BodyContentType;
        public string BodyCharSet => m_pop3Message?.BodyCharSet;
        public string BodyContentTransferEncoding => m_pop3Message?.BodyContentTransferEncoding;
        public bool IsMultipart => m_pop3Message != null && m_pop3Message.m_messageComponents.NumberOfComponents > 0;
        public IEnumerator MultipartEnumerator => m_pop3Message.m_messageComponents.m_component.GetEnumerator();
    }

    /// <summary>A parsed mail: sender, recipients, the raw Subject header, other headers and the
    /// body (a single part, or the parts of a multipart mail), each still transfer-encoded.</summary>
    public class ozPop3Message
    {
        private readonly bool _findAllRecipient;

        public string From;
        public string Subject;
        public ozRecipientList recipients = new ozRecipientList();
        public Dictionary<string, string> OptionalParams = new Dictionary<string, string>();
        public string Body;
        public string BodyContentType;
        public string BodyCharSet;
        public string BodyContentTransferEncoding;
        public ozPop3Components m_messageComponents = new ozPop3Components();

        public ozPop3Message(bool findAllRecipient)
        {
            _findAllRecipient = findAllRecipient;
        }

        public void ParseEmail(string[] lines)
        {
            using var stream = new MemoryStream(Encoding.Latin1.GetBytes(string.Join("\r\n", lines)));
            Load(MimeMessage.Load(stream));
        }

        internal void Load(MimeMessage message)
        {
            From = message.From.Mailboxes.FirstOrDefault()?.Address ?? "";
            var subject = message.Headers.FirstOrDefault(h => h.Id == HeaderId.Subject);
            Subject = subject == null ? "" : Encoding.Latin1.GetString(subject.RawValue).Trim();
            var addresses = _findAllRecipient ? message.To.Mailboxes.Concat(message.Cc.Mailboxes) : message.To.Mailboxes;
            foreach (var address in addresses)
                recipients.Add(address.Address);
            foreach (var header in message.Headers)
                if (header.Id != HeaderId.Subject && !OptionalParams.ContainsKey(header.Field))
                    OptionalParams.Add(header.Field, header.Value);

            if (message.Body is MimePart single)
            {
                BodyContentType = single.ContentType.MimeType.ToLowerInvariant();
                BodyCharSet = single.ContentType.Charset;
                BodyContentTransferEncoding = single.Headers[HeaderId.ContentTransferEncoding];
                Body = rawContent(single);
                return;
            }

            foreach (var part in message.BodyParts.OfType<MimePart>())
            {
                m_messageComponents.m_component.Add(new ozPop3Component
                {
                    ContentType = part.ContentType.MimeType.ToLowerInvariant(),
                    CharacterSet = part.ContentType.Charset,
                    ContentTransferEncoding = part.Headers[HeaderId.ContentTransferEncoding],
                    IsBody = !part.IsAttachment,
                    Data = rawContent(part)
                });
            }
        }

        private static string rawContent(MimePart part)
        {
            if (part.Content == null)
                return "";
            using var stream = new MemoryStream();
            part.Content.Stream.Position = 0;
            part.Content.Stream.CopyTo(stream);
            return Encoding.Latin1.GetString(stream.ToArray());
        }
    }

    /// <summary>Recipient addresses; the older parser handed them on as an ArrayList.</summary>
    public class ozRecipientList : List<string>
    {
        public static implicit operator ArrayList(ozRecipientList list) => new ArrayList(list);
    }

    public class ozPop3Components
    {
        public ArrayList m_component = new ArrayList();
        public int NumberOfComponents => m_component.Count;
    }

    /// <summary>One part of a multipart mail, its data still transfer-encoded.</summary>
    public class ozPop3Component
    {
        public string ContentType;
        public string CharacterSet;
        public string ContentTransferEncoding;
        public bool IsBody;
        public string Data;
    }

    public static class ozPop3Support
    {
        /// <summary>Decodes a transfer-encoded body (base64, quoted-printable or none) in its charset.</summary>
        public static string decodeBody(string data, string charset, string encoding)
        {
            if (data == null)
                return "";
            var bytes = Encoding.Latin1.GetBytes(data);
            switch ((encoding ?? "").Trim().ToLowerInvariant())
            {
                case "base64":
                    bytes = decode(new Base64Decoder(), bytes);
                    break;
                case "quoted-printable":
                    bytes = decode(new QuotedPrintableDecoder(), bytes);
                    break;
            }
            return getEncoding(charset).GetString(bytes);
        }

        private static byte[] decode(IMimeDecoder decoder, byte[] input)
        {
            var output = new byte[decoder.EstimateOutputLength(input.Length)];
            int n = decoder.Decode(input, 0, input.Length, output);
            return output.Take(n).ToArray();
        }

        private static Encoding getEncoding(string charset)
        {
            if (string.IsNullOrEmpty(charset))
                return Encoding.UTF8;
            try
            {
                return Encoding.GetEncoding(charset);
            }
            catch
            {
                return Encoding.UTF8;
            }
        }

        /// <summary>Decodes the encoded words (=?charset?B/Q?...?=) of a Subject header.</summary>
        public static string decodeSubject(string subject)
        {
            if (subject == null)
                return null;
            return MimeKit.Utils.Rfc2047.DecodeText(Encoding.Latin1.GetBytes(subject));
        }
    }

    public static class ozPop3Parse
    {
        /// <summary>The text of an HTML body: scripts and styles dropped, line breaks kept, tags removed, entities decoded.</summary>
        public static string html2text(string html)
        {
            if (string.IsNullOrEmpty(html))
                return "";
            var text = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"<br\s*/?>|</p\s*>|</div\s*>|</tr\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            text = WebUtility.HtmlDecode(text);
            text = Regex.Replace(text, @"[ \t\r]+\n", "\n");
            return text.Trim();
        }
    }
}

namespace DateParserUtils
{
    /// <summary>RFC 822 date parsing, handed on to MimeKit's date parser.</summary>
    public static class DateUtils
    {
        public static bool TryParse(byte[] text, out DateTimeOffset date)
        {
            return MimeKit.Utils.DateUtils.TryParse(text, out date);
        }
    }
}
