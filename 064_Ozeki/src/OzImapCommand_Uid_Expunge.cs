/*
 * Handles UID EXPUNGE. It resolves the stored UID set, replying BAD when the lookup returns null.
 * It then takes the list from the base RemoveTasksMarkedAsDeleted and deletes the UID-selected
 * tasks from the mailbox.
 */
namespace Ozeki
{
    using System.Collections.Generic;
    using System.Text;

    internal class OzImapCommand_Uid_Expunge : OzImapCommand_Expunge
    {
        private string _sequenceSet;

        public override void AppendCommandParams(string commandParams)
        {
            this._sequenceSet = commandParams;
        }

        protected override string GetResponseSafe()
        {
            OzMessageDeliveryTask[] tasks = base.GetMessagesByUid(this._sequenceSet);
            if (tasks == null)
            {
                return base.GetResponse_BAD("Arguments invalid.");
            }
            List<OzMessageDeliveryTask> tasksList = base.RemoveTasksMarkedAsDeleted();
            base.Session.Mailbox.DeleteTask(tasks);
            // The reply lists the session's pending expunge updates, then expunge lines for both
            // groups of tasks, then the tagged OK.
            tasksList.AddRange(tasks);
            StringBuilder str = new StringBuilder();
            base.Session.AppendUpdateMessagesOnlyExpunges(str);
            base.AppendExpungeResponses(str, tasksList);
            str.Append(
                base.Tag + 
                " OK Uid expunge completed.\r\n" 
            );
            return str.ToString();
        }
    }
}
