/*
 * Reports the length of the parsed message's RawMessage, for example "RFC822.SIZE 2048".
 */
namespace Ozeki
{
    using Ozeki.EmailParser;

    internal class OzImapFetchDataItem_RFC822_Size : OzImapFetchDataItem
    {
        public override string CreateResponse(OzMessageDeliveryTask task, string rawEmail, OzEmailMessageParser emailMessage)
        {
            string str = emailMessage.RawMessage.Length.ToString();
            return ("RFC822.SIZE " + str);
        }
    }
}
