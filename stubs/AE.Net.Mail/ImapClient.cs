// Stand-in for the IMAP client of the AE.Net.Mail library (not served): the members the IMAP client
// connection (095) calls, handing the work on to MailKit's ImapClient; messages are parsed by MimeKit.
using System.Net.Mail;
using AE.Net.Mail.Imap;
using MailKit;
using MailKit.Search;
using MailKit.Security;
using MimeKit;

namespace AE.Net.Mail
{
    public class ImapClient : IDisposable
    {
        private readonly MailKit.Net.Imap.ImapClient _client = new MailKit.Net.Imap.ImapClient();
        private IMailFolder _folder;

        /// <summary>
        /// The method argument is never read here, and MailKit's Authenticate picks the mechanism
        /// from what the server offers. AE.Net.Mail's client instead logs in with the mechanism
        /// that method names.
        /// </summary>
        public ImapClient(string host, string username, string password, AuthMethods method, int port, bool secure, bool skipSslValidation)
        {
            if (skipSslValidation)
                _client.ServerCertificateValidationCallback = (s, c, h, e) => true;
            _client.Connect(host, port, secure ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
            _client.Authenticate(username, password);
        }

        public Mailbox SelectMailbox(string name)
        {
            _folder = string.Equals(name, "INBOX", StringComparison.OrdinalIgnoreCase) ? _client.Inbox : _client.GetFolder(name);
            _folder.Open(FolderAccess.ReadWrite);
            return new Mailbox(name)
            {
                UIDValidity = (int)_folder.UidValidity,
                UIDNext = _folder.UidNext.HasValue ? (int)_folder.UidNext.Value.Id : 0
            };
        }

        /// <summary>UIDs (uid true) or sequence numbers of the messages matching the condition.</summary>
        public string[] Search(SearchCondition condition, bool uid = false)
        {
            var found = _folder.Search(condition.Query);
            if (uid)
                return found.Select(x => x.Id.ToString()).ToArray();
            var summaries = _folder.Fetch(found, MessageSummaryItems.UniqueId);
            return summaries.Select(x => (x.Index + 1).ToString()).ToArray();
        }

        /// <summary>The message with this UID; null when the mailbox has none.</summary>
        public OzMailMessage GetMessage(string uid, bool headersonly = false, bool setseen = true)
        {
            var id = new UniqueId(uint.Parse(uid));
            var summary = _folder.Fetch(new[] { id }, MessageSummaryItems.UniqueId | MessageSummaryItems.Flags).FirstOrDefault();
            if (summary == null)
                return null;
            return load(summary, headersonly, setseen);
        }

        /// <summary>The message at this index (0 = the first) of the mailbox; null when there is none.</summary>
        public OzMailMessage GetMessage(int index, bool headersonly = false, bool setseen = true)
        {
            if (index >= _folder.Count)
                return null;
            var summary = _folder.Fetch(index, index, MessageSummaryItems.UniqueId | MessageSummaryItems.Flags).FirstOrDefault();
            if (summary == null)
                return null;
            return load(summary, headersonly, setseen);
        }

        private OzMailMessage load(IMessageSummary summary, bool headersonly, bool setseen)
        {
            var message = new OzMailMessage { Uid = summary.UniqueId.Id.ToString(), Flags = toFlags(summary.Flags ?? MessageFlags.None) };
            if (headersonly)
                message.Load(new MimeMessage(_folder.GetHeaders(summary.UniqueId)));
            else
                message.Load(_folder.GetMessage(summary.UniqueId));
            if (setseen && !headersonly)
                _folder.AddFlags(summary.UniqueId, MessageFlags.Seen, true);
            return message;
        }

        private static Flags toFlags(MessageFlags f)
        {
            var flags = Flags.None;
            if (f.HasFlag(MessageFlags.Seen)) flags |= Flags.Seen;
            if (f.HasFlag(MessageFlags.Answered)) flags |= Flags.Answered;
            if (f.HasFlag(MessageFlags.Flagged)) flags |= Flags.Flagged;
            if (f.HasFlag(MessageFlags.Deleted)) flags |= Flags.Deleted;
            if (f.HasFlag(MessageFlags.Draft)) flags |= Flags.Draft;
            return flags;
        }

        /// <summary>Marks the message with this UID \Deleted; Expunge removes it.</summary>
        public void DeleteMessage(string uid)
        {
            _folder.AddFlags(new UniqueId(uint.Parse(uid)), MessageFlags.Deleted, true);
        }

        public void Expunge()
        {
            _folder.Expunge();
        }

        public void Disconnect()
        {
            if (_client.IsConnected)
                _client.Disconnect(true);
        }

        public void Dispose()
        {
            Disconnect();
            _client.Dispose();
        }
    }

    /// <summary>IMAP search criteria, built on MailKit's search queries.</summary>
    public class SearchCondition
    {
        internal SearchQuery Query;

        private SearchCondition(SearchQuery query)
        {
            Query = query;
        }

        /// <summary>A UID set such as "5:9" or "5:*".</summary>
        public static SearchCondition UID(string ids)
        {
            SearchQuery query = null;
            foreach (var part in ids.Split(','))
            {
                var range = part.Split(':');
                var first = parse(range[0]);
                var last = range.Length > 1 ? parse(range[1]) : first;
                var uids = SearchQuery.Uids(new UniqueIdRange(first, last));
                query = query == null ? uids : query.Or(uids);
            }
            return new SearchCondition(query);
        }

        private static UniqueId parse(string id)
        {
            return id.Trim() == "*" ? UniqueId.MaxValue : new UniqueId(uint.Parse(id.Trim()));
        }

        public static SearchCondition Undeleted()
        {
            return new SearchCondition(SearchQuery.NotDeleted);
        }

        public SearchCondition And(params SearchCondition[] other)
        {
            var query = Query;
            foreach (var o in other)
                query = query.And(o.Query);
            return new SearchCondition(query);
        }
    }

    /// <summary>A received mail: its UID, flags, addresses, subject, date and body (MimeKit parses it).</summary>
    public class OzMailMessage
    {
        public string Uid { get; set; }
        public Flags Flags { get; set; }
        public MailAddress From { get; set; }
        public List<MailAddress> To { get; } = new List<MailAddress>();
        public string Subject { get; set; }
        public DateTime Date { get; set; }
        public string Body { get; set; }
        public string ContentType { get; set; }
        public AlternateViewCollection AlternateViews { get; } = new AlternateViewCollection();

        internal void Load(MimeMessage message)
        {
            var from = message.From.Mailboxes.FirstOrDefault();
            if (from != null)
                From = new MailAddress(from.Address, from.Name ?? "");
            foreach (var to in message.To.Mailboxes)
                To.Add(new MailAddress(to.Address, to.Name ?? ""));
            Subject = message.Subject ?? "";
            Date = message.Date.LocalDateTime;
            if (message.Body is TextPart single)
            {
                ContentType = single.ContentType.MimeType;
                Body = single.Text;
            }
            else if (message.Body is Multipart)
            {
                foreach (var part in message.BodyParts.OfType<TextPart>().Where(p => !p.IsAttachment))
                    AlternateViews.Add(new Attachment { ContentType = part.ContentType.MimeType, Body = part.Text });
                Body = message.TextBody ?? "";
            }
        }

        public override string ToString()
        {
            return "From: " + From + ", Subject: " + Subject + ", UID: " + Uid;
        }
    }

    public class Attachment
    {
        public string ContentType { get; set; }
        public string Body { get; set; }
    }

    public class AlternateViewCollection : List<Attachment>
    {
        public Attachment GetTextView()
        {
            return this.FirstOrDefault(x => string.Equals(x.ContentType, "text/plain", StringComparison.OrdinalIgnoreCase));
        }

        public Attachment GetHtmlView()
        {
            return this.FirstOrDefault(x => string.Equals(x.ContentType, "text/html", StringComparison.OrdinalIgnoreCase));
        }
    }

    public class WarningEventArgs : EventArgs
    {
        public string Message { get; set; }
        public OzMailMessage MailMessage { get; set; }
    }
}

namespace AE.Net.Mail.Imap
{
    public class Mailbox
    {
        public Mailbox(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public int UIDValidity { get; set; }
        public int UIDNext { get; set; }
    }
}
