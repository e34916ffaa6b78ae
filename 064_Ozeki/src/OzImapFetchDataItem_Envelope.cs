/*
 * Builds ENVELOPE as ten space-separated fields: date, subject, from, sender, reply-to, to, cc,
 * bcc, in-reply-to and message-id. The date comes from the message's CreateDate rather than a
 * header. Sender and reply-to repeat the from value, and cc, bcc and in-reply-to are always NIL.
 * Each address is rendered as a parenthesised group of name, route, user and host, with NIL for
 * empty parts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ozeki.EmailParser;

namespace Ozeki
{
    internal class OzImapFetchDataItem_Envelope : OzImapFetchDataItem
    {
        public override string CreateResponse(OzMessageDeliveryTask task, string rawEmail, OzEmailMessageParser emailMessage)
        {
            var date = OzImapFetchDataItem.AddQM(OzDateTime.ToEmailDate(task.Message.CreateDate));
            var subject = OzImapFetchDataItem.AddQM(emailMessage.Headers.Subject);
            var from = OzImapFetchDataItem.CreateStruct(getAddressStruct(emailMessage.Headers.From));
            var sender = from;
            var replyTo = from;
            var to = getAddressStruct(emailMessage.Headers.To);
            var cc = "NIL";
            var bcc = "NIL";
            var inReplyTo = "NIL";
            var messageId = OzImapFetchDataItem.AddQM(emailMessage.Headers.MessageId);

            var tmp = new[] {date, subject, from, sender, replyTo, to, cc, bcc, inReplyTo, messageId};
            var content = String.Join(" ", tmp);
            return "ENVELOPE (" + content + ")";
        }

        /// <summary>
        /// Address groups are concatenated with no separator and wrapped in one outer pair of
        /// parentheses; an empty sequence gives NIL.
        /// </summary>
        private string getAddressStruct(IEnumerable<RfcMailAddress> mailAddresses)
        {
            var sb = new StringBuilder();
            foreach (var mailAddress in mailAddresses)
            {
                var tmp2 = getAddressStruct(mailAddress);
                if (tmp2 != "NIL")
                {
                    sb.Append(tmp2);
                }
            }

            return CreateStruct(sb.ToString());
        }

        /// <summary>
        /// A null address gives NIL, which the list overload then drops.
        /// </summary>
        private string getAddressStruct(RfcMailAddress mailAddress)
        {
            if (mailAddress == null)
            {
                return "NIL";
            }

            var displayName = AddQM(mailAddress.DisplayName);
            var adlRoute = "NIL";
            var localPart = AddQM(mailAddress.MailAddress.User);
            var host = AddQM(mailAddress.MailAddress.Host);
            var tmp = new[] {displayName, adlRoute, localPart, host};
            var str = string.Join(" ", tmp);
            var returnValue = CreateStruct(str);
            return returnValue;
        } 
    }
}
