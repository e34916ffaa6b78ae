/*
 * Handles RENAME while parsing its parameters. Both quoted names are mapped to system queue keys,
 * and a system folder name on either side is refused with a logged warning. Otherwise the queue is
 * renamed under the queue manager lock. Any exception from the rename is swallowed, and the
 * response reports only whether the rename succeeded.
 */
namespace Ozeki
{
    class OzImapCommand_Rename : OzImapCommand
    {
        bool _renameSuccess = false;

        public override void AppendCommandParams(string commandParams)
        {
            var imapOldName = CyneTraStrings.ChopQuotedVar(ref commandParams, '\"', '\0');
            var oosOldKey = OzImapFolderNameMatch.ConvertToSystemQKey(imapOldName, Session);

            if (OzImapFolderNameMatch.IsSystemFolderName(imapOldName))
            {
                OzLogger.Log(Session.LogSource, LogLevel.Warning, "Cannot rename system folder '" + imapOldName + "'.");
                return;
            }


            var imapNewName = CyneTraStrings.ChopQuotedVar(ref commandParams, '\"', '\0');
            var oosNewKey = OzImapFolderNameMatch.ConvertToSystemQKey(imapNewName, Session);

            if (OzImapFolderNameMatch.IsSystemFolderName(imapNewName))
            {
                OzLogger.Log(Session.LogSource, LogLevel.Warning, "Cannot change name from '" + imapOldName + "' to system folder name '" + imapNewName + "'.");
                return;
            }


            // A failure leaves _renameSuccess false, so the client gets NO rather than an error.
            try
            {
                var qm = Session.C.Msg.Qm;
                lock (qm)
                {
                    qm.RenameQ(oosOldKey, oosNewKey);
                }
                _renameSuccess = true;
            }
            catch
            {
            }
        }

        public override string GetResponseSingleLine()
        {
            if (!_renameSuccess)
                return "NO Rename cannot be performed.";

            return "OK Rename completed.";
        }
    }
}
