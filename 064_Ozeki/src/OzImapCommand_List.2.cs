/*
 * Handles LIST, whose parameters are an optional parenthesized selection option, a quoted
 * reference name and a quoted mailbox name. An empty reference with "%" or "*" lists every queue,
 * or only subscribed ones when the options mention subscribed. An empty reference with another
 * name lists that exact mailbox if it exists, and anything else yields one placeholder line.
 * Subscription comes from a queue's Imap_Subscribe tag when present, and otherwise from the
 * default subscription list.
 */
using System.Linq;
using System.Text;

namespace Ozeki
{
    class OzImapCommand_List : OzImapCommand
    {
        bool _onlySubscribed;
        string _referenceName;
        string _mailboxName;

        public override void AppendCommandParams(string commandParams)
        {
            // Blank parameters leave both names null, which GetResponseSafe answers with BAD.
            if (string.IsNullOrWhiteSpace(commandParams))
                return;

            _onlySubscribed = chopSelectionOptionSubscribed(ref commandParams);
            _referenceName = CyneTraStrings.ChopQuotedVar(ref commandParams, '\"', '\0');
            _mailboxName = CyneTraStrings.ChopQuotedVar(ref commandParams, '\"', '\0');
        }

        protected override string GetResponseSafe()
        {
            if (_referenceName == null || _mailboxName == null)
                return GetResponse_BAD("arguments invalid");

            var sb = new StringBuilder();
            // Wildcards are recognized only as the whole mailbox name, so "INBOX*" is looked up
            // literally as a folder of that name.
            if (_referenceName == "" && (_mailboxName == "%" || _mailboxName == "*"))
            {
                if (_onlySubscribed)
                    appendMailboxesOnlySubscribed(sb);
                else
                    appendMailboxesAll(sb);
            }
            else if (_referenceName == "" && _mailboxName.Length > 0)
                appendMailboxIfExists(sb, _mailboxName);
            else
                sb.Append("* LIST (/NoSelect) NIL \"\"\r\n");

            sb.Append(Tag + " OK List completed.\r\n");
            return sb.ToString();
        }

        bool chopSelectionOptionSubscribed(ref string commandParams)
        {
            if (commandParams.TrimStart().StartsWith("(") == false)
                return false;

            // Any option text containing "subscribed", in any case, turns on the subscribed-only
            // listing.
            var optionsOfSelection = CyneTraStrings.ChopQuotedVar(ref commandParams, '(', ')').ToLowerInvariant();
            if (optionsOfSelection.Contains("subscribed"))
                return true;

            return false;
        }

        void appendMailboxesAll(StringBuilder sb)
        {
            var subscribedFolders = OzImapFolderNameMatch.GetDefaultSubscriptions();
            foreach (var q in Session.C.Msg.Qm.Select().Query())
            {
                var imapFolderName = OzImapFolderNameMatch.ConvertToImapFolderName(q, Session);
                var isSubscribed = this.isSubscribed(subscribedFolders, q, imapFolderName);
                var untaggedResponse = createUntaggedResponse(imapFolderName, isSubscribed);
                sb.Append(untaggedResponse + "\r\n");
            }
        }

        void appendMailboxesOnlySubscribed(StringBuilder sb)
        {
            var subscribedFolders = OzImapFolderNameMatch.GetDefaultSubscriptions();
            foreach (var q in Session.C.Msg.Qm.Select().Query())
            {
                var imapFolderName = OzImapFolderNameMatch.ConvertToImapFolderName(q, Session);
                var isSubscribed = this.isSubscribed(subscribedFolders, q, imapFolderName);
                if (isSubscribed)
                {
                    var untaggedResponse = createUntaggedResponse(imapFolderName, isSubscribed);
                    sb.Append(untaggedResponse + "\r\n");
                }
            }
        }

        void appendMailboxIfExists(StringBuilder sb, string mailboxName)
        {
            var qm = Session.C.Msg.Qm;
            var systemQKey = OzImapFolderNameMatch.ConvertToSystemQKey(mailboxName, Session);
            // A missing mailbox produces no untagged line, yet the command still ends with OK.
            if (!qm.ContainsKey(systemQKey))
                return;

            var mailbox = qm[systemQKey];
            var subscribedFolders = OzImapFolderNameMatch.GetDefaultSubscriptions();
            var isSubscribed = this.isSubscribed(subscribedFolders, mailbox, mailboxName);
            var untaggedReponse = createUntaggedResponse(mailboxName, isSubscribed);
            sb.Append(untaggedReponse + "\r\n");
        }

        /// <summary>
        /// An Imap_Subscribe tag overrides the defaults: only the value "true", in any case, counts
        /// as subscribed, so "false" hides even a default-subscribed folder. Without the tag, the
        /// IMAP name is looked up in the default list.
        /// </summary>
        bool isSubscribed(string[] subscribedFolderNames, OzQueue q, string imapFolderName)
        {
            if (!q.Tags.ContainsTag("Imap_Subscribe"))
            {
                if (subscribedFolderNames.Contains(imapFolderName))
                    return true;

                return false;
            }

            if (q.Tags.GetTag("Imap_Subscribe").ToLowerInvariant() == "true")
                return true;

            return false;
        }

        /// <summary>
        /// Example: a subscribed folder "Sent" gives * LIST (\Subscribed \NoInferiors \UnMarked)
        /// NIL "Sent".
        /// </summary>
        string createUntaggedResponse(string imapFolderName, bool subscribed)
        {
            return "* LIST (" + (subscribed ? "\\Subscribed " : "") + "\\NoInferiors \\UnMarked) NIL \"" + imapFolderName + "\"";
        }
    }
}
