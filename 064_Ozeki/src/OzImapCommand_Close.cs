/*
 * Handles CLOSE: permanently removes each task in the current mailbox tagged Deleted, then closes
 * the mailbox and answers OK.
 */
using System.Linq;

namespace Ozeki
{
    class OzImapCommand_Close : OzImapCommand
    {
        public override string GetResponseSingleLine()
        {
            removeMessagesMarkedAsDeleted();
            Session.CloseMailbox();
            return "OK Close completed.";
        }

        void removeMessagesMarkedAsDeleted()
        {
            var tasks = Session.Mailbox.Select()
                .Where(t => t.Message.Tags.ContainsTag("Deleted"))
                .Query()
                .ToArray();

            // With nothing tagged Deleted, the mailbox is left untouched before closing.
            if (tasks.Length == 0)
                return;


            foreach (var task in tasks)
                Session.Mailbox.DeleteTask(task);
        }
    }
}
