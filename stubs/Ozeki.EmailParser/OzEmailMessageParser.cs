// Stand-in for the e-mail parser library the e-mail server (064) names (Ozeki.EmailParser: not served):
// the members its SMTP, IMAP FETCH/APPEND code calls, handing the parsing and decoding on to MimeKit.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;

namespace Ozeki.EmailParser.Common { }

namespace Ozeki.EmailParser
{
    /// <summary>A parsed e-mail: its headers and its top message part.</summary>
    public class OzEmailMessageParser
    {
        public byte[] RawMessage { get; }
        public OzEmailMessageParsed_Headers Headers { get; }
        public OzEmailMessageParsed_MessagePart MessagePart { get; }

        public OzEmailMessageParser(string rawMessage) : this(Encoding.UTF8.GetBytes(rawMessage ?? ""))
        {
        }

        public OzEmailMessageParser(byte[] rawMessage)
        {
            RawMessage = rawMessage;
            using (var stream = new MemoryStream(rawMessage))
            {
                var message = MimeMessage.Load(stream);
                Headers = new OzEmailMessageParsed_Headers(message);
                MessagePart = new OzEmailMessageParsed_MessagePart(message.Body);
            }
        }

        /// <summary>The gateway messages of the mail: one per To address (one without a recipient when it has none),
        /// from its From address, with the subject as text, or the plain text body when there is no subject.</summary>
        public List<OzMessage> ToOzMessages()
        {
            var text = !string.IsNullOrEmpty(Headers.Subject) ? Headers.Subject : (MessagePart.GetPlainText() ?? "").Trim();
            var recipients = Headers.To.Select(a => a.Address).DefaultIfEmpty(null);
            var messages = new List<OzMessage>();
            foreach (var to in recipients)
            {
                var msg = new OzMessage();
                msg.FromAddress = Headers.From?.Address;
                msg.ToAddress = to;
                msg.Text = text;
                messages.Add(msg);
            }
            return messages;
        }
    }

    /// <summary>The headers of a parsed e-mail.</summary>
    public class OzEmailMessageParsed_Headers
    {
        public NameValueCollection AllHeaders { get; } = new NameValueCollection();
        public string Subject { get; }
        public RfcMailAddress From { get; }
        public List<RfcMailAddress> To { get; }
        public string MessageId { get; }
        /// <summary>The Date header as written.</summary>
        public string Date { get; }
        public DateTime DateSent { get; }
        /// <summary>The X-Ozeki-Auth header ("user;password").</summary>
        public string XOzekiAuth { get; }

        internal OzEmailMessageParsed_Headers(MimeMessage message)
        {
            foreach (var header in message.Headers)
                AllHeaders.Add(header.Field, header.Value);
            Subject = message.Subject;
            From = message.From.Mailboxes.Select(m => new RfcMailAddress(m)).FirstOrDefault();
            To = message.To.Mailboxes.Select(m => new RfcMailAddress(m)).ToList();
            MessageId = message.MessageId;
            Date = message.Headers[HeaderId.Date];
            DateSent = message.Date.UtcDateTime;
            XOzekiAuth = message.Headers["X-Ozeki-Auth"];
        }
    }

    /// <summary>An e-mail address with its display name.</summary>
    public class RfcMailAddress
    {
        public string DisplayName { get; }
        public string Address { get; }
        public System.Net.Mail.MailAddress MailAddress { get; }

        internal RfcMailAddress(MailboxAddress mailbox)
        {
            DisplayName = mailbox.Name ?? "";
            Address = mailbox.Address;
            MailAddress = new System.Net.Mail.MailAddress(mailbox.Address);
        }
    }

    /// <summary>A MIME part of a parsed e-mail: a leaf with a decoded body, or a multipart with its parts.</summary>
    public class OzEmailMessageParsed_MessagePart
    {
        public System.Net.Mime.ContentType ContentType { get; }
        public string ContentId { get; }
        public string ContentDescription { get; }
        public ContentTransferEncoding ContentTransferEncoding { get; }
        /// <summary>The decoded body of a leaf part; null for a multipart.</summary>
        public byte[] Body { get; }
        /// <summary>The parts of a multipart; null for a leaf.</summary>
        public List<OzEmailMessageParsed_MessagePart> MessageParts { get; }
        public bool IsPlainText => ContentType.MediaType == "text/plain" && Body != null;

        internal OzEmailMessageParsed_MessagePart(MimeEntity entity)
        {
            entity ??= new TextPart("plain") { Text = "" };
            ContentType = new System.Net.Mime.ContentType(entity.ContentType.MimeType);
            ContentType.CharSet = entity.ContentType.Charset ?? "us-ascii";
            ContentId = entity.ContentId;
            ContentDescription = entity.Headers[HeaderId.ContentDescription];
            if (entity is Multipart multipart)
            {
                MessageParts = multipart.Select(e => new OzEmailMessageParsed_MessagePart(e)).ToList();
                return;
            }
            var part = entity as MimePart;
            ContentTransferEncoding = part == null ? ContentTransferEncoding.SevenBit : toEncoding(part.ContentTransferEncoding);
            using (var stream = new MemoryStream())
            {
                if (part?.Content != null)
                    part.Content.DecodeTo(stream);
                else if (entity is MessagePart inner)
                    inner.Message.WriteTo(stream);
                Body = stream.ToArray();
            }
        }

        public string GetBodyAsText()
        {
            if (Body == null)
                return string.Empty;
            Encoding encoding;
            try { encoding = Encoding.GetEncoding(ContentType.CharSet); }
            catch (ArgumentException) { encoding = Encoding.UTF8; }
            return encoding.GetString(Body);
        }

        internal string GetPlainText()
        {
            if (IsPlainText)
                return GetBodyAsText();
            return MessageParts?.Select(p => p.GetPlainText()).FirstOrDefault(t => !string.IsNullOrEmpty(t));
        }

        static ContentTransferEncoding toEncoding(MimeKit.ContentEncoding encoding)
        {
            switch (encoding)
            {
                case MimeKit.ContentEncoding.EightBit: return ContentTransferEncoding.EightBit;
                case MimeKit.ContentEncoding.QuotedPrintable: return ContentTransferEncoding.QuotedPrintable;
                case MimeKit.ContentEncoding.Base64: return ContentTransferEncoding.Base64;
                case MimeKit.ContentEncoding.Binary: return ContentTransferEncoding.Binary;
                default: return ContentTransferEncoding.SevenBit;
            }
        }
    }
}
