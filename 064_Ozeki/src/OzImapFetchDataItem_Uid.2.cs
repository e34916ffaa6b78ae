/*
 * Writes "UID n" from the message's Imap_Uid tag. If the tag is missing or empty, it returns an
 * empty string.
 */
namespace Ozeki
{
    using Ozeki.EmailParser;

    internal class OzImapFetchDataItem_Uid : OzImapFetchDataItem
    {
        public override string CreateResponse(OzMessageDeliveryTask task, string rawEmail, OzEmailMessageParser emailMessage)
        {
            string tag = task.Message.Tags.GetTag("Imap_Uid");
            if (string.IsNullOrEmpty(tag))
            {
                return "";
            }
            return ("UID " + tag);
        }
    }
}
