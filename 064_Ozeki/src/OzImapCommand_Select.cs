/*
 * Handles the IMAP SELECT command in two steps. AppendCommandParams strips the quotes from the
 * mailbox name, maps it to a queue key and opens that queue on the session if the queue manager
 * holds it. GetResponseSafe then reads the session's open mailbox and builds the untagged FLAGS,
 * EXISTS, RECENT, optional UNSEEN, PERMANENTFLAGS, UIDNEXT and UIDVALIDITY lines, followed by the
 * tagged READ-WRITE OK. An unknown name leaves the session as it was. NO is returned only when the
 * session has no mailbox at all.
 */
namespace Ozeki
{
    using System.Linq;
    using System.Text;

    internal class OzImapCommand_Select : OzImapCommand
    {
        public override void AppendCommandParams(string commandParams)
        {
            this.selectMailbox(commandParams);
        }

        private string getResponse(
            int msgCount,
            int recentMsgCount,
            int firstUnseenMsgPos,
            int nextUid,
            int uidValidity
        )
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(
                "* FLAGS (\\Seen \\Answered \\Flagged \\Deleted \\Draft)\r\n"
            );
            builder.Append(
                "* " + 
                msgCount.ToString() + 
                " EXISTS\r\n"
            );
            builder.Append(
                "* " + 
                recentMsgCount.ToString() + 
                " RECENT\r\n"
            );
            // The UNSEEN line is written only for a position above zero. Zero means no unseen
            // message was found or its position tag did not parse.
            if (firstUnseenMsgPos > 0)
            {
                builder.Append(
                    "* OK [UNSEEN " + 
                    firstUnseenMsgPos.ToString() + 
                    "] Message " + 
                    firstUnseenMsgPos.ToString() + 
                    " is first unseen\r\n"
                );
            }
            builder.Append(
                "* OK [PERMANENTFLAGS (\\Seen \\Answered \\Flagged \\Deleted \\Draft \\*)] Limited\r\n");
            builder.Append(
                "* OK [UIDNEXT " + 
                nextUid.ToString() + 
                "] Predicted next UID\r\n"
            );
            builder.Append(
                "* OK [UIDVALIDITY " + 
                uidValidity.ToString() + 
                "] UIDs valid\r\n");
            builder.Append(
                base.Tag + " OK [READ-WRITE] Select completed.\r\n"
            );
            return builder.ToString();
        }

        protected override string GetResponseSafe()
        {
            if (base.Session.Mailbox == null)
            {
                return base.GetResponse_NO("No such mailbox.");
            }
            // The tasks are read into an array once, so the count and the unseen search both work
            // on the same snapshot.
            var tasks = base.Session.Mailbox.Select().Query().ToArray();
            int firstUnseenMsgPos;
            // Takes the first task without a Seen tag and parses its Imap_Position tag. For
            // example, "3" gives "* OK [UNSEEN 3] ...". With no unseen task, FirstOrDefault yields
            // null, TryParse fails and the value stays 0.
            int.TryParse(
                tasks
                .Where(t => !t.Message.Tags.ContainsTag("Seen"))
                .Select(t => t.Message.Tags.GetTag("Imap_Position"))
                .FirstOrDefault(), 
                out firstUnseenMsgPos
            );
            // For example, a session MaxUid of 41 announces UIDNEXT 42.
            int nextUid = base.Session.MaxUid + 1;
            // The full task count is passed both as EXISTS and as RECENT.
            return this.getResponse(
                tasks.Length,
                tasks.Length,
                firstUnseenMsgPos,
                nextUid, base.Session.UidValidity
            );
        }

        private void selectMailbox(string mailboxName)
        {
            string sysQKey = OzImapFolderNameMatch.ConvertToSystemQKey(
                CyneTraStrings.GetWithoutSurroundingQuotes(mailboxName), 
                base.Session
            );
            OzQManager qm = base.Session.C.Msg.Qm;
            // An unknown key returns silently. Any reply about it comes from GetResponseSafe.
            if (!qm.ContainsKey(sysQKey))
            {
                return;
            }
            OzQueue sessionFolder = qm[sysQKey];
            base.Session.OpenMailbox(sessionFolder);
        }
    }
}
