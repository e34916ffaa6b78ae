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
            // The size is the length of the body, not of the decoded text that is sent, so the two
            // can differ for encoded bodies.
            sb.Append("{" + (emailMessage.MessagePart.Body.Length + 2).ToString() + "}\r\n");
            sb.Append(emailMessage.MessagePart.GetBodyAsText() + "\r\n");
            return sb.ToString();
        }
    }
}
