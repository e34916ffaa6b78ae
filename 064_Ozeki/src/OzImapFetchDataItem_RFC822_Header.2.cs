/*
 * Returns the message headers as an RFC822.HEADER literal. GetMessageHeaders also provides the
 * header text for the BODY[HEADER] fetch.
 */
using Ozeki.EmailParser;
using System.Text;

namespace Ozeki
{
    internal class OzImapFetchDataItem_RFC822_Header : OzImapFetchDataItem
    {
        public override string CreateResponse(OzMessageDeliveryTask task, string rawEmail, OzEmailMessageParser emailMessage)
        {
            // RFC822.HEADER
            string header = GetMessageHeaders(emailMessage);

            // {954}\r\n
            // + count of octets
            StringBuilder sb = new StringBuilder();
            sb.Append("RFC822.HEADER ");
            // The +2 counts the CRLF added after the header lines, which makes the blank line that
            // ends the header block. Characters are counted as ASCII bytes.
            sb.Append("{" + (Encoding.ASCII.GetBytes(header).Length + 2).ToString() + "}\r\n");

            // \r\n at the end of message header
            sb.Append(header + "\r\n");

            return sb.ToString();
        }

        /// <summary>
        /// Rebuilds the header block from the parsed collection as "Name: value" lines, one per
        /// value. A repeated header therefore gives several lines, and the order follows the
        /// collection's keys.
        /// </summary>
        public static string GetMessageHeaders(OzEmailMessageParser emailMessage)
        {
            StringBuilder sb = new StringBuilder();

            // warning: message headers can occur several times
            System.Collections.Specialized.NameValueCollection allHeaders = emailMessage.Headers.AllHeaders;

            foreach(string headerKey in allHeaders.Keys)
            {
                string[] headerValues = allHeaders.GetValues(headerKey);
                if(headerValues == null)
                {
                    continue;
                }

                foreach(string headerValue in headerValues)
                {
                    sb.Append(headerKey + ": " + headerValue);
                    sb.Append("\r\n");
                }
            }

            return sb.ToString();
        }
    }
}
