/*
 * Returns RFC822.SIZE as the character length of the parsed message's raw text.
 */
namespace Ozeki
{
    internal class OzImapFetchDataItem_RFC822_Size : OzImapFetchDataItem
    {
        public override string CreateResponse(OzMessageDeliveryTask task, string rawEmail, Ozeki.EmailParser.OzEmailMessageParser emailMessage)
        {
            var size = emailMessage.RawMessage.Length.ToString();
            return "RFC822.SIZE " + size;
        }
    }
}
