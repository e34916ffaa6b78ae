/*
 * MOVE variant that resolves the sequence set by UID instead of position and names itself "Uid
 * move".
 */
namespace Ozeki
{
    internal class OzImapCommand_Uid_Move : OzImapCommand_Move
    {
        protected override string GetCommandName()
        {
            return "Uid move";
        }

        protected override OzMessageDeliveryTask[] GetMessages(string sequenceSet)
        {
            return this.GetMessagesByUid(sequenceSet);
        }
    }
}
