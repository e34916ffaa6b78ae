/*
 * Copies the messages chosen by a sequence set into another folder. It replies OK, or BAD when the
 * set gives no messages, or NO when the folder is unknown. GetMessages and GetCommandName are
 * virtual, so a subclass can choose messages another way and use its own name in the reply while
 * keeping this flow.
 */
namespace Ozeki
{
    internal class OzImapCommand_Copy : OzImapCommand
    {
        protected string CommandParams;

        // a003 COPY 2:4 MEETING

        public override void AppendCommandParams(string commandParams)
        {
            this.CommandParams = commandParams;
        }

        protected override string GetResponseSafe()
        {
            // Cuts the sequence set from the front and leaves the target folder name in
            // CommandParams.
            string sequenceSet = CyneTraStrings.ChopFront(ref CommandParams, " ");
            OzMessageDeliveryTask[] tasks = this.GetMessages(sequenceSet);
            if (tasks == null)
            {
                return GetResponse_BAD("Arguments invalid.");
            }

            if (!this.CopyMessages(tasks, this.CommandParams))
            {
                return GetResponse_NO("Copy cannot be performed.");
            }

            return this.Tag + " OK " + this.GetCommandName() + " completed.\r\n";
        }

        protected virtual OzMessageDeliveryTask[] GetMessages(string sequenceSet)
        {
            return this.GetMessagesByPos(sequenceSet);
        }

        /// <summary>
        /// Surrounding quotes are removed from the folder name before it is converted to a queue
        /// key. Each task is forked and given a new ID, and its Imap_Uid and Imap_Position tags are
        /// removed, so the copy carries no numbering from the source folder. The original tasks are
        /// not changed.
        /// </summary>
        protected bool CopyMessages(OzMessageDeliveryTask[] tasks, string toMailboxName)
        {
            string qKey = OzImapFolderNameMatch.ConvertToSystemQKey(CyneTraStrings.GetWithoutSurroundingQuotes(toMailboxName), Session);

            OzQManager qManager = Session.C.Msg.Qm;

            if (!qManager.ContainsKey(qKey))
            {
                return false;
            }

            OzQueue targetQueue = qManager[qKey];

            foreach (OzMessageDeliveryTask task in tasks)
            {
                OzMessageDeliveryTask taskClone = task.Fork();
                taskClone.Message.Tags.RemoveTag("Imap_Uid");
                taskClone.Message.Tags.RemoveTag("Imap_Position");
                taskClone.CreateNewID();
                targetQueue.Add(taskClone);
            }

            return true;
        }

        protected virtual string GetCommandName()
        {
            return "Copy";
        }
    }
}
