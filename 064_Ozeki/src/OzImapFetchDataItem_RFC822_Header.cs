/*
 * Returns the message headers as an RFC822.HEADER literal whose count is the ASCII byte length
 * plus the trailing CRLF. GetMessageHeaders, which BODY[HEADER] also uses, rebuilds the header
 * block from the parsed message.
 */
using System.Text;
using Ozeki.EmailParser;

namespace Ozeki
{
    internal class OzImapFetchDataItem_RFC822_Header : OzImapFetchDataItem
    {
        public override string CreateResponse(OzMessageDeliveryTask task, string rawEmail, OzEmailMessageParser emailMessage)
        {
            var messageHeaders = OzImapFetchDataItem_RFC822_Header.GetMessageHeaders(emailMessage);
            var sb = new StringBuilder();
            sb.Append("RFC822.HEADER ");
            sb.Append("{" + (Encoding.ASCII.GetBytes(messageHeaders).Length + 2).ToString() + "}\r\n");
            sb.Append(messageHeaders + "\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// Writes one "Name: value" line per value, so a header with two values becomes two lines.
        /// Names keep their stored spelling, and the order follows the header collection's keys.
        /// </summary>
        public static string GetMessageHeaders(OzEmailMessageParser emailMessage)
        {
            var builder = new StringBuilder();
            var headers = emailMessage.Headers.AllHeaders;
            foreach (string headerName in headers.Keys)
            {
                var headerValues = headers.GetValues(headerName);
                if (headerValues != null)
                {
                    foreach (var rHeaderVal in headerValues)
                    {
                        builder.Append(headerName + ": " + rHeaderVal);
                        builder.Append("\r\n");
                    }
                }
            }

            return builder.ToString();
        }
    }
}
