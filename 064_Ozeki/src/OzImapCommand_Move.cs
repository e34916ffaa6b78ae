/*
 * Handles MOVE. The sequence set is taken off the front of the parameters, and the rest names the
 * destination folder. Each selected task is moved there from the selected folder, then expunge
 * updates and a tagged OK are returned. An invalid set answers BAD, and an unknown destination
 * answers NO.
 */
using System.Text;

namespace Ozeki
{
    class OzImapCommand_Move : OzImapCommand
    {
        protected string CommandParams;

        public override void AppendCommandParams(string commandParams)
        {
            CommandParams = commandParams;
        }

        protected override string GetResponseSafe()
        {
            // Find the messages to be copied.
            string messageIds = CyneTraStrings.ChopFront(ref CommandParams, " ");
            // ChopFront has already shortened CommandParams, so from here it holds only the
            // destination name.
            var tasks = GetMessages(messageIds);
            if (tasks == null)
                return GetResponse_BAD("Arguments invalid.");


            // Move the messages.
            if (!MoveMessages(tasks, CommandParams))
                return GetResponse_NO("Move cannot be performed.");

            // Append the response.
            var sb = new StringBuilder();
            Session.AppendUpdateMessagesOnlyExpunges(sb);
            // Like the other responses, this tagged line ends with CRLF.
            sb.Append(Tag + " OK " + GetCommandName() + " completed.\r\n");
            return sb.ToString();
        }

        protected virtual OzMessageDeliveryTask[] GetMessages(string sequenceSet)
        {
            return GetMessagesByPos(sequenceSet);
        }

        protected bool MoveMessages(OzMessageDeliveryTask[] tasks, string mailboxName)
        {
            string systemQKey = OzImapFolderNameMatch.ConvertToSystemQKey(CyneTraStrings.GetWithoutSurroundingQuotes(mailboxName), Session);
            var qm = Session.C.Msg.Qm;
            if (!qm.ContainsKey(systemQKey))
                return false;

            var destinationQueue = qm[systemQKey];
            foreach (var task in tasks)
                qm.MoveTask(Session.SelectedFolder, destinationQueue, task);

            return true;
        }

        /// <summary>
        /// Overridable, so a derived command can reuse this flow with its own name in the OK line.
        /// </summary>
        protected virtual string GetCommandName()
        {
            return "Move";
        }
    }
}
