/*
 * Implements IMAP IDLE as a command that stays open until the client sends DONE. Before DONE, the
 * response is a continuation line; when a folder is selected, it also enables new-task
 * notification and appends pending updates. After DONE, notification is disabled and a tagged OK
 * ends the command.
 */
using System;
using System.Text;

namespace Ozeki
{
    internal class OzImapCommand_Idle : OzImapCommand
    {
        private bool isCompleted = false;

        public override bool IsCompleted()
        {
            return this.isCompleted;
        }

        public override void AppendCommandData(string commandData)
        {
            commandData = commandData.Trim();
            // The line is compared after trimming and ignoring case; any other line, including a
            // blank one, leaves the command open.
            if (commandData.ToUpperInvariant() != "DONE")
            {
                return;
            }

            this.isCompleted = true;
        }

        protected override string GetResponseSafe()
        {
            if (this.isCompleted)
            {
                this.Session.DisableNewTaskNotification();
                return this.Tag + " OK Idle completed.\r\n";
            }

            if (this.Session.SelectedFolder == null)
            {
                return "+ idling (no folder selected)\r\n";
            }
            var sb = new StringBuilder();
            sb.Append("+ idling (" + this.Session.SelectedFolder.ID + ")\r\n");
            this.Session.EnableNewTaskNotification();
            this.Session.AppendUpdateMessagesAll(sb);
            return sb.ToString();
        }
    }
}
