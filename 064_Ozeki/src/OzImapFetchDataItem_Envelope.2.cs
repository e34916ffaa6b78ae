using Ozeki.EmailParser;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    // C: A654 FETCH 2:4 (FLAGS BODY[HEADER.FIELDS (DATE FROM)])
    // S: * 2 FETCH....
    // S: * 3 FETCH....
    // S: * 4 FETCH....
    // S: A654 OK FETCH completed

    //    A FETCH response includes a data item name and value for each of
    //   the requested data items.  The value might be a simple value (for
    //   example, the message UID is a 32-bit value), NIL (for example, the
    //   envelope is non-existent for an [RFC-822] message that contains no
    //   [RFC-822] message header), a parenthesized list (for example, the
    //   message body structure; see below for details), or a string with
    //   octet length-based framing.  All data item name tokens defined in
    //   this specification are valid as data item names in a FETCH response.

    //   Note that the server can send FETCH responses for any messages,
    //   perhaps due to a delayed response to a previous command, not just
    //   for messages that are relevant to the previously-issued command.
    //   This occurrence is not an error. 
    
    //   In particular, except within an error message, command syntax errors MUST be reported
    //   with BAD responses, and implementation errors which are not specific to the
    //   client's command can be reported with NO responses.

    // DOCUMENTATION ON ENVELOPE
    // https://tools.ietf.org/html/rfc3501#section-7.4.2
    // https://tools.ietf.org/html/rfc3501

    // EXAMPLE: https://tools.ietf.org/html/rfc3501#section-6.4.2
    internal class OzImapFetchDataItem_Envelope : OzImapFetchDataItem
    {

        /// <summary>
        /// The envelope order is fixed: date, subject, from, sender, reply-to, to, cc, bcc,
        /// in-reply-to, message-id.
        /// </summary>
        public override string CreateResponse(OzMessageDeliveryTask task, string rawEmail, OzEmailMessageParser emailMessage)
        {
            // StringStruct (DateTimeString)
            string dateTimeStr = OzImapFetchDataItem.AddQM(OzDateTime.ToEmailDate(task.Message.CreateDate));

            // StringStruct(EnvelopeStructure)    nstring  ==  NString
            string emailSubject = OzImapFetchDataItem.AddQM(emailMessage.Headers.Subject);

            string from = OzImapFetchDataItem.CreateStruct(getAddressStruct(emailMessage.Headers.From));
            // Sender and reply-to repeat From, and Cc, Bcc and In-Reply-To are always NIL.
            string sender = from;
            string replyTo = from;
            string to = getAddressStruct(emailMessage.Headers.To);
            string cc = "NIL";
            string bcc = "NIL";

            string inReplyTo = "NIL";
            string messageId = OzImapFetchDataItem.AddQM(emailMessage.Headers.MessageId);

            string envelopeStruct = string.Join(
                " ",
                new string[]
                {
                   dateTimeStr, 
                    emailSubject, 
                    from, 
                    sender,
                    replyTo,
                    to,
                    cc,
                    bcc,
                    inReplyTo,
                    messageId
                });
            return "ENVELOPE (" + envelopeStruct + ")";
        }

        /// <summary>
        /// Missing addresses are skipped. The rest are joined without separators into one
        /// parenthesized list.
        /// </summary>
        private string getAddressStruct(IEnumerable<RfcMailAddress> mailAddresses)
        {
            StringBuilder mailAddressList = new StringBuilder();
            foreach (RfcMailAddress mailAddress in mailAddresses)
            {
                string addressStruct = getAddressStruct(mailAddress);
                if(addressStruct == "NIL")
                {
                    continue;
                }
                mailAddressList.Append(addressStruct);
            }
            // Address-list
            return OzImapFetchDataItem.CreateStruct(mailAddressList.ToString());
        }

        private string getAddressStruct(RfcMailAddress mailAddress)
        {
            if(mailAddress == null)
            {
                return "NIL";
            }

            string contactName = OzImapFetchDataItem.AddQM(mailAddress.DisplayName);
            // this specific information must be left NIL
            string routeOfSourceEmails = "NIL";
            // An address structure is name, source route (always NIL), mailbox user and host.
            string emailNameOfRecepient = OzImapFetchDataItem.AddQM(mailAddress.MailAddress.User);
            string hostName = OzImapFetchDataItem.AddQM(mailAddress.MailAddress.Host);
            // Address - structure
            return OzImapFetchDataItem.CreateStruct(
                string.Join(
                    " ",
                    new string[]
                    {
                        contactName,
                        routeOfSourceEmails,
                        emailNameOfRecepient,
                        hostName
                    }));
        }
    }
}
