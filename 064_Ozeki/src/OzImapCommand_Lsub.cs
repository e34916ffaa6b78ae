/*
 * Handles LSUB like LIST but without selection options, reporting only subscribed mailboxes. An
 * empty reference with "%" or "*" lists every subscribed queue, another name lists that exact
 * mailbox if it exists and is subscribed, and anything else yields one placeholder line.
 * Subscription follows the LIST rule: a queue's Imap_Subscribe tag decides when present, otherwise
 * the default subscription list does.
 */
using System.Linq;
using System.Text;

namespace Ozeki
{
    class OzImapCommand_Lsub : OzImapCommand
    {
        string _referenceName;
        string _mailboxName;

        public override void AppendCommandParams(string commandParams)
        {
            // Blank parameters leave both names null, which leads to BAD.
            if (string.IsNullOrWhiteSpace(commandParams))
                return;

            _referenceName = CyneTraStrings.ChopQuotedVar(ref commandParams, '\"', '\0');
            _mailboxName = CyneTraStrings.ChopQuotedVar(ref commandParams, '\"', '\0');
        }

        protected override string GetResponseSafe()
        {
            if (_referenceName == null || _mailboxName == null)
                return GetResponse_BAD("arguments invalid");

            var sb = new StringBuilder();
            if (_referenceName == "" && (_mailboxName == "%" || _mailboxName == "*"))
            {
                appendMailboxesOnlySubscribed(sb);
            }
            else if (_referenceName == "" && _mailboxName.Length > 0)
                appendMailboxIfExistsAndSubscribed(sb, _mailboxName);
            else
                sb.Append("* LSUB (/NoSelect) NIL \"\"\r\n");

            sb.Append(Tag + " OK Lsub completed.\r\n");
            return sb.ToString();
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
                    var untaggedResponse = createUntaggedResponse(imapFolderName);
                    sb.Append(untaggedResponse + "\r\n");
                }
            }
        }

        void appendMailboxIfExistsAndSubscribed(StringBuilder sb, string mailboxName)
        {
            var qm = Session.C.Msg.Qm;
            var systemQKey = OzImapFolderNameMatch.ConvertToSystemQKey(mailboxName, Session);
            if (!qm.ContainsKey(systemQKey))
                return;

            var mailbox = qm[systemQKey];
            var subscribedFolders = OzImapFolderNameMatch.GetDefaultSubscriptions();
            var isSubscribed = this.isSubscribed(subscribedFolders, mailbox, mailboxName);
            // An existing but unsubscribed mailbox is left out silently, and the reply is still
            // OK.
            if (!isSubscribed)
                return;

            var untaggedReponse = createUntaggedResponse(mailboxName);
            sb.Append(untaggedReponse + "\r\n");
        }

        /// <summary>
        /// Only a tag value of "true", in any case, counts; any other tag value makes the queue
        /// unsubscribed even if its name is in the defaults.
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
        /// Every line carries \Subscribed, because only subscribed folders reach this point.
        /// </summary>
        string createUntaggedResponse(string imapFolderName)
        {
            return "* LSUB (\\Subscribed \\NoInferiors \\UnMarked) NIL \"" + imapFolderName + "\"";
        }
    }
}
