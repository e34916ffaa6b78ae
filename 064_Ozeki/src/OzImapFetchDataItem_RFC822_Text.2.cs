using Ozeki.EmailParser;
using System.Text;

namespace Ozeki
{
    // Base64
    // https://tools.ietf.org/html/rfc2045#section-6.8
    internal class OzImapFetchDataItem_RFC822_Text : OzImapFetchDataItem
    {
        public override string CreateResponse(OzMessageDeliveryTask task, string rawEmail, OzEmailMessageParser emailMessage)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("RFC822.TEXT ");
            // The size is taken from the same text that is sent. The +2 covers the trailing CRLF.
            string bodyText = emailMessage.MessagePart.GetBodyAsText();
            sb.Append("{" + (bodyText.Length + 2).ToString() + "}\r\n");
            sb.Append(bodyText + "\r\n");
            return sb.ToString();
        }
    }
}
