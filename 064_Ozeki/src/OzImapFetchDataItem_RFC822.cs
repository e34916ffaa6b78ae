/*
 * Returns the raw message after RFC822 as a literal whose count is the ASCII byte length plus 2
 * for the trailing CRLF.
 */
using System.Text;
using Ozeki.EmailParser;

namespace Ozeki
{
    internal class OzImapFetchDataItem_RFC822 : OzImapFetchDataItem
    {
        public override string CreateResponse(OzMessageDeliveryTask task, string rawEmail, OzEmailMessageParser emailMessage)
        {
            var sb = new StringBuilder();
            sb.Append("RFC822 ");
            sb.Append("{" + (Encoding.ASCII.GetBytes(rawEmail).Length + 2).ToString() + "}\r\n");
            sb.Append(rawEmail + "\r\n");
            return sb.ToString();
        }
    }
}
