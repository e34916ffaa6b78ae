/*
 * Handles IMAP UNSUBSCRIBE. It strips the quotes from the folder name and maps it to a queue key.
 * It then sets that queue's Imap_Subscribe tag to "false" and saves the queue through the queue
 * manager. Any exception from the lookup or the save is swallowed, and the reply is OK in every
 * case.
 */
namespace Ozeki
{
    internal class OzImapCommand_Unsubscribe : OzImapCommand
    {
        public override void AppendCommandParams(string commandParams)
        {
            string folderName = CyneTraStrings.GetWithoutSurroundingQuotes(commandParams);
            string sysQKey = OzImapFolderNameMatch.ConvertToSystemQKey(folderName, base.Session);
            try
            {
                OzQManager qm = base.Session.C.Msg.Qm;
                OzQueue item = qm[sysQKey];
                item.Tags.AddTag("Imap_Subscribe", "false");
                qm.UpdateItem(item);
            }
            catch
            {
            }
        }

        public override string GetResponseSingleLine()
        {
            return "OK Unsubscribe completed.";
        }
    }
}
