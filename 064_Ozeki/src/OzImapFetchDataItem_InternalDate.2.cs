/*
 * Answers INTERNALDATE with the message's own Date header, passed through AddQM.
 */
using Ozeki.EmailParser;

namespace Ozeki
{
    internal class OzImapFetchDataItem_InternalDate : OzImapFetchDataItem
    {
        public override string CreateResponse(OzMessageDeliveryTask task, string rawEmail, OzEmailMessageParser emailMessage)
        {
            string dateStr = OzImapFetchDataItem.AddQM(emailMessage.Headers.Date);
            return "INTERNALDATE " + dateStr;
        }
    }
}
