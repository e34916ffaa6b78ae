/*
 * Handles CREATE by doing the work as soon as the parameters arrive. The unquoted IMAP name is
 * mapped to a system queue key, and a new standard queue is created and tagged with the original
 * IMAP name. The later response only reports whether this succeeded.
 */
namespace Ozeki
{
    class OzImapCommand_Create : OzImapCommand
    {
        private bool createFailed;

        public override void AppendCommandParams(string commandParams)
        {
            string oldImapName = CyneTraStrings.GetWithoutSurroundingQuotes(commandParams);
            string oldOosKey = OzImapFolderNameMatch.ConvertToSystemQKey(oldImapName, Session);
            var qm = Session.C.Msg.Qm;
            // The lock keeps the existence check and the creation together against other code that
            // locks the same queue manager, such as Rename.
            lock (qm)
            {
                try
                {
                    // Check if folder exists.
                    if (qm.ContainsKey(oldOosKey))
                    {
                        createFailed = true;
                        return;
                    }

                    var newOozkey = OzImapFolderNameMatch.ConvertToSystemQName(oldImapName);
                    var queue = qm.CreateQ(newOozkey, OzQType.Standard);
                    queue.Tags.AddTag("Imap_Folder_Name", oldImapName);
                    qm.UpdateItem(queue);
                }
                catch
                {
                    createFailed = true;
                    return;
                }
            }
        }

        public override string GetResponseSingleLine()
        {
            if (createFailed)
                return "NO Create failed.";
            return "OK Create completed.";
        }
    }
}
