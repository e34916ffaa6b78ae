/*
 * Returns the raw message as an RFC822 literal. The size is the ASCII byte count plus 2 for the
 * CRLF added after the message, so each non-ASCII character counts as one byte.
 */
using Ozeki.EmailParser;
using System.Text;

namespace Ozeki
{
    internal class OzImapFetchDataItem_RFC822 : OzImapFetchDataItem
    {
        public override string CreateResponse(OzMessageDeliveryTask task, string rawEmail, OzEmailMessageParser emailMessage)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("RFC822 ");
            sb.Append("{" + (Encoding.ASCII.GetBytes(rawEmail).Length + 2).ToString() + "}\r\n");
            sb.Append(rawEmail + "\r\n");
            return sb.ToString();
        }
    }
}
