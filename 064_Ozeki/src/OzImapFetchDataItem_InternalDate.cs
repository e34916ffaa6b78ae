/*
 * Returns INTERNALDATE as the quoted Date header of the parsed message, or NIL when that header is
 * empty.
 */
namespace Ozeki
{
    internal class OzImapFetchDataItem_InternalDate : OzImapFetchDataItem
    {
        public override string CreateResponse(OzMessageDeliveryTask task, string rawEmail, Ozeki.EmailParser.OzEmailMessageParser emailMessage)
        {
            var date = OzImapFetchDataItem.AddQM(emailMessage.Headers.Date);
            return "INTERNALDATE " + date;
        }
    }
}
