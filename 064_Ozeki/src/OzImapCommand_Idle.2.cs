/*
 * Handles IDLE as a command that stays open. The first response is a "+ idling" continuation, and
 * only a client line reading DONE, after trimming and in any case, completes it.
 */
using System;
using System.Linq;
using System.Text;

namespace Ozeki
{
    class OzImapCommand_Idle : OzImapCommand
    {
        // The situation is ended by the client.
        bool isCompleted = false;
        public override bool IsCompleted()
        {
            return isCompleted;
        }

        public override void AppendCommandData(string commandData)
        {
            commandData = commandData.Trim();
            if (commandData.ToUpperInvariant() != "DONE")
                return;

            isCompleted = true;
        }

        protected override string GetResponseSafe()
        {
            if (isCompleted)
            {
                // After DONE, new-task notification is turned off again before the tagged OK.
                Session.DisableNewTaskNotification();
                return Tag + " OK Idle completed.\r\n";
            }

            // With no folder selected, the continuation is sent without enabling notification or
            // adding updates.
            if (Session.SelectedFolder == null)
                return "+ idling (no folder selected)\r\n";

            var sb = new StringBuilder();
            var folderName = Session.SelectedFolder.ID;
            sb.Append("+ idling (" + folderName + ")\r\n");
            Session.EnableNewTaskNotification();
            Session.AppendUpdateMessagesAll(sb, 1);
            return sb.ToString();
        }
    }
}
