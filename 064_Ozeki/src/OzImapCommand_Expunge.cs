/*
 * Handles EXPUNGE. It removes every task tagged Deleted from the session mailbox and sends one
 * untagged EXPUNGE line per removed task. Then it adds the session's other pending expunge updates
 * and the tagged OK.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    // a202 EXPUNGE
    internal class OzImapCommand_Expunge : OzImapCommand
    {
        protected override string GetResponseSafe()
        {
            List<OzMessageDeliveryTask> tasksMarkedAsDeleted = RemoveTasksMarkedAsDeleted();

            StringBuilder sb = new StringBuilder();

            AppendExpungeResponses(sb, tasksMarkedAsDeleted);
            Session.AppendUpdateMessagesOnlyExpunges(sb);

            sb.Append(Tag + " OK " + "Expunge completed." + "\r\n");
            return sb.ToString();
        }

        protected List<OzMessageDeliveryTask> RemoveTasksMarkedAsDeleted()
        {
            List<OzMessageDeliveryTask> tasksMarkedAsDeleted = Session.Mailbox.Select().Query().Where(x => x.Message.Tags.ContainsTag("Deleted")).ToList();
            Session.Mailbox.DeleteTask(tasksMarkedAsDeleted);
            return tasksMarkedAsDeleted;
        }

        protected void AppendExpungeResponses(StringBuilder sb, IEnumerable<OzMessageDeliveryTask> tasksMarkedAsDeleted)
        {
            // Positions are sent from highest to lowest. That way each number is still correct
            // while the client moves later messages down after each line. For example, positions 2
            // and 5 are sent as 5, then 2. Every removed task needs a numeric Imap_Position tag
            // for this sort.
            foreach(OzMessageDeliveryTask task in tasksMarkedAsDeleted.OrderByDescending(t => int.Parse(t.Message.Tags.GetTag("Imap_Position"))))
            {
                string pos = task.Message.Tags.GetTag("Imap_Position");
                // * 3 EXPUNGE
                sb.Append("* " + pos + " EXPUNGE" + "\r\n");
            }
        }
    }
}
