using System.Text;
using Ozeki.EmailParser;

namespace Ozeki
{
    internal class OzImapFetchDataItem_RFC822_Text : OzImapFetchDataItem
    {
        public override string CreateResponse(OzMessageDeliveryTask task, string rawEmail, OzEmailMessageParser emailMessage)
        {
            var sb = new StringBuilder();
            sb.Append("RFC822.TEXT ");
            // The size is taken from Body while the text comes from GetBodyAsText. The +2 covers
            // the trailing CRLF.
            sb.Append("{" + (emailMessage.MessagePart.Body.Length + 2).ToString() + "}\r\n");
            sb.Append(emailMessage.MessagePart.GetBodyAsText() + "\r\n");

            return sb.ToString();
        }
    }
}
