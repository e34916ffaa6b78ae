/*
 * Returns UID from the message's Imap_Uid tag. A missing or empty tag gives the empty string,
 * which fails the whole FETCH.
 */
namespace Ozeki
{
    internal class OzImapFetchDataItem_Uid : OzImapFetchDataItem
    {
        public override string CreateResponse(OzMessageDeliveryTask task, string rawEmail, Ozeki.EmailParser.OzEmailMessageParser emailMessage)
        {
            var uid = task.Message.Tags.GetTag("Imap_Uid");
            if (string.IsNullOrEmpty(uid))
            {
                return "";
            }
            return "UID " + uid;
        }
    }
}
