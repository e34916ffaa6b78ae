/*
 * Builds a plain-text email from a message delivery task: a fixed header block whose addresses are
 * rewritten to a configured domain, a blank line, then the message text encoded as UTF-8
 * quoted-printable. EnvToEmail joins GetMessageHeaders with the whole-text body encoder, and the
 * IMAP fetch code calls that body encoder on its own. The task's message text is used twice, as
 * the Subject header and as the body. The class is static and keeps no state.
 */
using Ozeki.EmailParser;
using Ozeki.EmailParser.Common;
using System;
using System.IO;
using System.Text;

namespace Ozeki
{

    public static class OzEmailServerCommon
    {
        /// <summary>
        /// The header block already ends every line with CRLF, so the first CRLF added here is the
        /// blank line that separates headers from body. The body encoder already adds one CRLF, and
        /// one more follows it.
        /// </summary>
        public static string EnvToEmail(OzMessageDeliveryTask env, string domain)
        {
            string eMailHeaders = GetMessageHeaders(env, domain);
            string eMailBody = GetMessageBodyEncoded(env);

            StringBuilder emailContent = new StringBuilder();
            emailContent.Append(eMailHeaders);
            emailContent.Append("\r\n");

            emailContent.Append(eMailBody);
            emailContent.Append("\r\n");

            return emailContent.ToString();
        }

        /// <summary>
        /// Both addresses go through updateDomain first, so every header line that names an address
        /// shows the rewritten form. The task ID is used both in the Received trace and as the
        /// Message-ID. The creation date appears twice, in Received and in Date.
        /// </summary>
        public static string GetMessageHeaders(OzMessageDeliveryTask deliveryTask, string domain)
        {
            string fromAddress = updateDomain(deliveryTask.Message.FromAddress, domain);
            string toAddress = updateDomain(deliveryTask.Message.ToAddress, domain);

            StringBuilder eMailHeaders = new StringBuilder();
            eMailHeaders.Append("Return-Path: <" + fromAddress + ">\r\n");
            eMailHeaders.Append("Received: from " + fromAddress + " (localhost.localdomain [127.0.0.1])\r\n");
            eMailHeaders.Append("   by Ozeki NG SMS Gateway with id " + deliveryTask.ID + "\r\n");
            eMailHeaders.Append("   for " + toAddress + "; ");
            eMailHeaders.Append(OzDateTime.ToEmailDate(deliveryTask.CreateDate) + "\r\n");

            eMailHeaders.Append("Message-ID: <" + deliveryTask.ID + ">\r\n");
            eMailHeaders.Append("Date: " + OzDateTime.ToEmailDate(deliveryTask.CreateDate) + "\r\n");
            // The display name is the bare address, Base64-wrapped as an encoded word so that
            // non-ASCII text fits in a header.
            eMailHeaders.Append("From: \"" + utf8Encode(fromAddress) + "\" <" + fromAddress + ">\r\n");
            eMailHeaders.Append("To: \"" + utf8Encode(toAddress) + "\" <" + toAddress + ">\r\n");

            // The Subject carries the whole message text in one encoded word, including any line
            // breaks it has.
            eMailHeaders.Append("Subject: " + utf8Encode(deliveryTask.Message.Text) + "\r\n");
            eMailHeaders.Append("Status: O\r\n");
            eMailHeaders.Append("Content-Type: text/plain; charset=utf-8\r\n");
            eMailHeaders.Append("Content-Transfer-Encoding: quoted-printable\r\n");

            return eMailHeaders.ToString();
        }

        /// <summary>
        /// Keeps at most numberOfLines lines and ends each one with CRLF, whatever line ending it
        /// had before. It stops early when the reader runs out. For example, "a\nb\nc" with
        /// numberOfLines 2 gives "a\r\nb\r\n" before encoding, and a count of zero or less gives an
        /// empty body.
        /// </summary>
        public static string GetMessageBodyEncoded(OzMessageDeliveryTask deliveryTask, int numberOfLines)
        {
            TextReader textReader = new StringReader(deliveryTask.Message.Text);
            StringBuilder limitedBodyRows = new StringBuilder();

            for (int index = 0; index < numberOfLines; index++)
            {
                string line = textReader.ReadLine();
                if (line == null)
                {
                    break;
                }

                limitedBodyRows.Append(line + "\r\n");
            }

            return CyneTraStrings.ToQuotedPrintable(limitedBodyRows.ToString(), Encoding.UTF8);
        }

        public static string GetMessageBodyEncoded(OzMessageDeliveryTask deliveryTask)
        {
            return CyneTraStrings.ToQuotedPrintable(deliveryTask.Message.Text + "\r\n", Encoding.UTF8);
        }

        /// <summary>
        /// An address with no domain first gets "@" plus the configured domain. If the configured
        /// domain is "localhost", the address keeps whatever domain it has. Otherwise only the user
        /// part is kept and the configured domain replaces the rest, so name@X with domain Y
        /// becomes name@Y.
        /// </summary>
        private static string updateDomain(string address, string domainConfig)
        {
            if (CyneTraStrings.GetDomain(address) == "")
            {
                address = address + "@" + domainConfig;
            }

            if (domainConfig == "localhost")
            {
                return address;
            }

            string name = CyneTraStrings.GetUsername(address);
            return name + "@" + domainConfig;
        }

        /// <summary>
        /// Produces a "B" encoded word: the UTF-8 bytes in Base64, placed between =?UTF-8?B? and
        /// ?=. A long value gives one long header line.
        /// </summary>
        private static string utf8Encode(string headerVal)
        {
            string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(headerVal));
            return "=?UTF-8?B?" + encoded + "?=";
        }
    }
}
