/*
 * Describes a message as a single non-multipart body structure: media type, subtype, charset
 * parameter, content ID, description, transfer encoding, octet size and line count. String fields
 * go through AddQM. The BODYSTRUCTURE item wraps this list in parentheses, and the BODY item with
 * no section reuses the same static method.
 */
using Ozeki.EmailParser;
using System;

namespace Ozeki
{
    // https://tools.ietf.org/html/rfc3501
    // https://tools.ietf.org/html/rfc822
    // https://tools.ietf.org/html/rfc2045
    internal class OzImapFetchDataItem_BodyStructure : OzImapFetchDataItem
    {
        public override string CreateResponse(OzMessageDeliveryTask task, string rawEmail, OzEmailMessageParser emailMessage)
        {
            //BODYSTRUCTURE
            string bodyStructure = OzImapFetchDataItem_BodyStructure.GetBodyStructureWithoutExtData(rawEmail, emailMessage);
            return "BODYSTRUCTURE (" + bodyStructure + ")";
        }

        /// <summary>
        /// The charset is the only parameter sent. The size is the length of the parsed body. The
        /// line count is the number of CRLF-separated pieces of the body text, so "a\r\nb" counts 2
        /// and "a\r\nb\r\n" counts 3.
        /// </summary>
        public static string GetBodyStructureWithoutExtData(string rawEmail, OzEmailMessageParser emailMessage)
        {
            string contentTypeMediaType = AddQM(getType(emailMessage.MessagePart.ContentType.MediaType).ToUpperInvariant());

            string contentTypeMediaSubtype = AddQM(getSubType(emailMessage.MessagePart.ContentType.MediaType).ToUpperInvariant());

            // nil if not defined
            string bodyId = AddQM(emailMessage.MessagePart.ContentId);

            // nil if not defined
            string contentDescription = AddQM(emailMessage.MessagePart.ContentDescription);

            string contentTypeParams = CreateStruct(
                AddQM("CHARSET") + " " +
           AddQM(emailMessage.MessagePart.ContentType.CharSet.ToUpperInvariant()));

            string bodyTextEncoding = AddQM(getEncoding(emailMessage.MessagePart.ContentTransferEncoding).ToUpperInvariant());

            // number of octets
            string raw = emailMessage.MessagePart.Body.Length.ToString();

            // number of lines
            string numberOfLines = emailMessage.MessagePart.GetBodyAsText().Split(new string[] { "\r\n" }, StringSplitOptions.None).Length.ToString();

            string bodyStructure = string.Join(" ", new string[]
            {
               contentTypeMediaType,
               contentTypeMediaSubtype,
               contentTypeParams,
               bodyId,
               contentDescription,
               bodyTextEncoding,
               raw,
               numberOfLines,
            });
            return bodyStructure;
        }

        /// <summary>
        /// Returns the text before the first slash, so "text/html" gives "text". Empty or slashless
        /// input gives "text".
        /// </summary>
        private static string getType(string mediaType)
        {
            if (string.IsNullOrEmpty(mediaType))
            {
                return "text";
            }

            int slashIdx = mediaType.IndexOf("/");
            if(slashIdx < 0)
            {
                return "text";
            }

            return mediaType.Substring(0, slashIdx);
        }

        /// <summary>
        /// Returns everything after the first slash, so "multipart/alternative" gives
        /// "alternative". Empty or slashless input gives "plain".
        /// </summary>
        private static string getSubType(string mediaType)
        {
            if(string.IsNullOrEmpty(mediaType))
            {
                return "plain";
            }

            int slashIdx = mediaType.IndexOf("/");
            if (slashIdx < 0)
            {
                return "plain";
            }

            return mediaType.Substring(slashIdx + 1, mediaType.Length - slashIdx - 1);
        }

        /// <summary>
        /// Maps the parser's transfer encoding to its MIME token. Any value not listed falls back
        /// to 7bit.
        /// </summary>
        private static string getEncoding(Ozeki.EmailParser.ContentTransferEncoding encoding)
        {
            switch (encoding)
            {
                case Ozeki.EmailParser.ContentTransferEncoding.SevenBit:
                    return "7bit";
                case Ozeki.EmailParser.ContentTransferEncoding.EightBit:
                    return "8bit";
                case Ozeki.EmailParser.ContentTransferEncoding.QuotedPrintable:
                    return "quoted-printable";
                case Ozeki.EmailParser.ContentTransferEncoding.Base64:
                    return "base64";
                case Ozeki.EmailParser.ContentTransferEncoding.Binary:
                    return "binary";
                default:
                    return "7bit";
            }
        }
    }
}
