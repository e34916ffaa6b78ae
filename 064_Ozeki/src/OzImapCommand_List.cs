/*
 * Implements IMAP LIST. The parameters give an optional parenthesised selection option, a
 * reference name and a mailbox pattern. With an empty reference and a % or * pattern, every queue
 * from the session is reported, optionally only the subscribed ones. With an empty reference and a
 * literal name, only that folder is reported, and only if it exists; anything else gets one fixed
 * placeholder line. Subscription comes from a queue's Imap_Subscribe tag or, if the tag is absent,
 * from the default subscription list.
 */
using System;
using System.Text;
using Ozeki.EmailParser;

namespace Ozeki
{
    internal class OzImapCommand_List : OzImapCommand
    {
        private bool _onlySubscribed;
        private string _referenceName;
        private string _mailboxName;

        public override void AppendCommandParams(string commandParams)
        {
            // Blank parameters leave both names null, and GetResponseSafe answers that with BAD.
            if ( string.IsNullOrWhiteSpace(commandParams) )
            {
                return;
            }
            
            // first arg is a selection option_
            _onlySubscribed = chopSelectionOptionSubscribed(ref commandParams);

            // A null left in either field is treated by GetResponseSafe as invalid arguments.
            _referenceName = CyneTraStrings.ChopQuotedVar(ref commandParams);
            _mailboxName = CyneTraStrings.ChopQuotedVar(ref commandParams);
        }

        protected override string GetResponseSafe()
        {
            if (_referenceName == null || _mailboxName == null)
            {
                return GetResponse_BAD("arguments invalid");
            }

            var sb = new StringBuilder();
            if (_referenceName == "" && (_mailboxName == "%" || _mailboxName == "*"))
            {
                // Listing all folders:
                // * Response mailboxes:
                                   
                if (_onlySubscribed)
                {
                    appendMailboxesOnlySubscribed(sb);
                }
                else
                {
                    appendMailboxesAll(sb);
                }
            }
            else if (_referenceName == "" && _mailboxName.Length > 0)
            {
                // returns only information about the specified folder $mailboxName
                appendMailboxIfExists(sb, _mailboxName);
            }
            else
            {
                // Some mail clients (Mozilla Thunderbird 31.4.0) issues a LIST command with empty _mailboxName. 
                sb.Append(@"* LIST (/NoSelect) NIL """"" + "\r\n");
            }
            
            // The tagged OK is sent in all three branches, including when a named folder was not
            // found and no untagged line was written.
            sb.Append(Tag + " OK List completed.\r\n");
            return sb.ToString();
        }

        private bool chopSelectionOptionSubscribed(ref string commandParams)
        {
            // A selection option is recognised only when the parameters start with "(". Otherwise
            // nothing is consumed and the option is off.
            if ( !commandParams.TrimStart().StartsWith("(") )
            {
                return false;
            }
            
            var param = CyneTraStrings.ChopQuotedVar(ref commandParams, '(', ')');
            // This is a case-insensitive substring test, so both "(SUBSCRIBED)" and "(subscribed
            // remote)" enable the option.
            var isSubscribedSelectionOption = param.ToLowerInvariant().Contains("subscribed");
            if (isSubscribedSelectionOption)
            {
                return true;
            }
            return false;
        }

        private void appendMailboxesAll(StringBuilder sb)
        {
            // Walks every entry returned by manQ.Select().Query(), naming each one through
            // ConvertToImapFolderName.
            var manQ = this.Session.C.Msg.Qm;
            string[] subscribedFolders = OzImapFolderNameMatch.GetDefaultSubscriptions();

            foreach (var Q in manQ.Select().Query())
            {
                var subscribed = OzImapFolderNameMatch.ConvertToImapFolderName(Q, this.Session);
               
                bool isSubscribed = this.isSubscribed(subscribedFolders, Q, subscribed);
                string response = createUntaggedResponse(subscribed, isSubscribed);
                sb.Append(response + "\r\n");
            }
        }

        /// <summary>
        /// Performs the same walk as appendMailboxesAll, but skips every entry that isSubscribed
        /// rejects.
        /// </summary>
        private void appendMailboxesOnlySubscribed(System.Text.StringBuilder sb)
        {
            var manQ = this.Session.C.Msg.Qm;
            string[] subscribedFolders = OzImapFolderNameMatch.GetDefaultSubscriptions();

            foreach (var Q in manQ.Select().Query())
            {
                var subscribed = OzImapFolderNameMatch.ConvertToImapFolderName(Q, this.Session);

                bool isSubscribed = this.isSubscribed(subscribedFolders, Q, subscribed);
                if (!isSubscribed)
                {
                    continue;
                }

                string response = createUntaggedResponse(subscribed, isSubscribed);
                sb.Append(response + "\r\n");
            }
        }

        private void appendMailboxIfExists(System.Text.StringBuilder sb, string mailboxName)
        {
            var manQ = this.Session.C.Msg.Qm;

            // The client's name is mapped to a system key for the lookup. The reply and the
            // subscription check still use the client's own spelling, not the converted name.
            string q_key = OzImapFolderNameMatch.ConvertToSystemQKey(mailboxName, this.Session);
            if (!manQ.ContainsKey(q_key))
            {
                return;
            }

            var Q = manQ[q_key];
            var subscribedFolders = OzImapFolderNameMatch.GetDefaultSubscriptions();
            var subscribed = isSubscribed(subscribedFolders, Q, mailboxName);
            string response = createUntaggedResponse(mailboxName, subscribed);
            sb.Append(response + "\r\n");
        }

        /// <summary>
        /// An Imap_Subscribe tag takes precedence: only a value equal to "true", ignoring case,
        /// counts as subscribed, so "false" hides a folder that is on the default list. Without the
        /// tag, a case-sensitive exact match against the default list decides.
        /// </summary>
        private bool isSubscribed(string[] subscribedFolderNames, OzQueue q, string imapFolderName)
        {
            if (!q.Tags.ContainsTag("Imap_Subscribe"))
            {
                var contains = Array.Exists(subscribedFolderNames, x => x == imapFolderName);
                if (contains)
                {
                    return true;
                }
                
                return false;
            }

            var imapSubscribed = q.Tags.GetTag("Imap_Subscribe").ToLowerInvariant();
            if (imapSubscribed == "true")
            {
                return true;
            }

            return false;
        }

        private string createUntaggedResponse(string imapFolderName, bool subscribed)
        {
            // For example, a subscribed folder named INBOX gives * LIST (\Subscribed \NoInferiors
            // \UnMarked) NIL "INBOX", where NIL is the hierarchy delimiter.
            return "* LIST (" + (subscribed ? "\\Subscribed " : "") +  @"\NoInferiors \UnMarked) NIL " + @"""" + imapFolderName + @"""";
        }
    }
}
