/*
 * Closes the session's mailbox and answers with one OK line.
 */
namespace Ozeki
{
    internal class OzImapCommand_Unselect : OzImapCommand
    {
        public override string GetResponseSingleLine()
        {
            base.Session.CloseMailbox();
            return "OK Unselect completed.";
        }
    }
}
