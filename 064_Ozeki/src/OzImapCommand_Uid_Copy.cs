/*
 * COPY variant that resolves the sequence set by UID instead of position and names itself "Uid
 * copy".
 */
namespace Ozeki
{
    internal class OzImapCommand_Uid_Copy : OzImapCommand_Copy
    {
        protected override OzMessageDeliveryTask[] GetMessages(string sequenceSet)
        {
            return this.GetMessagesByUid(sequenceSet);
        }

        protected override string GetCommandName()
        {
            return "Uid copy";
        }
    }
}
