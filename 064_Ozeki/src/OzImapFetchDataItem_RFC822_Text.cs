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
            // The size is taken from the same text that GetBodyAsText returns. The +2 covers
            // the trailing CRLF.
            var bodyText = emailMessage.MessagePart.GetBodyAsText();
            sb.Append("{" + (bodyText.Length + 2).ToString() + "}\r\n");
            sb.Append(bodyText + "\r\n");

            return sb.ToString();
        }
    }
}
