/*
 * Handles DELETE by removing the named folder as soon as the parameters arrive, then reports the
 * result in a single response line. Quotes around the name are removed first. A system folder name
 * is refused and logged. Any exception from the queue manager leaves _deleteSuccess false, so the
 * reply is NO.
 */
namespace Ozeki
{
    internal class OzImapCommand_Delete : OzImapCommand
    {
        private bool _deleteSuccess;

        // a002 DELETE INBOX

        public override void AppendCommandParams(string commandParams)
        {
            string commandParamsOp = CyneTraStrings.GetWithoutSurroundingQuotes(commandParams);

            string qKey = OzImapFolderNameMatch.ConvertToSystemQKey(commandParamsOp, Session);

            if (OzImapFolderNameMatch.IsSystemFolderName(commandParamsOp))
            {
                OzLogger.Log(Session.LogSource, LogLevel.Error, "Cannot delete system folder '" + commandParamsOp + "'.");
                return;
            }

            deleteFolder(qKey);
        }

        public override string GetResponseSingleLine()
        {
            if(!_deleteSuccess)
            {
                return "NO Delete cannot be performed.";
            }
            else
            {
                return "OK Delete completed.";
            }
        }

        private void deleteFolder(string folderNameQKey)
        {
            try
            {
                OzQManager qManager = Session.C.Msg.Qm;
                // The queue manager object itself is locked while the queue is removed.
                lock(qManager)
                {
                    qManager.DeleteQ(folderNameQKey);
                }
                _deleteSuccess = true;
            }
            catch
            {
            }
        }
    }
}
