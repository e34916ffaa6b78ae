/*
 * Parses a MIME multipart text into MimeAttachment objects collected in Attachments. The
 * constructor finds the boundary and calls ParseMultipart, which splits the text on it and passes
 * each part to ParsePart. ParsePart separates headers from content and recurses into
 * ParseMultipart for nested multiparts. Otherwise it builds one attachment, named from header
 * parameters read by Parameter, with content decoded according to the transfer encoding. Malformed
 * base64 makes Convert throw out of the constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace evreVia
{
    /// <summary>
    /// Splits a MIME multipart body (e.g. the part of an MM7 request after the SOAP envelope)
    /// into its parts; nested multiparts are opened, so Attachments holds the content parts only.
    /// The boundary is taken from the first "--boundary" line of the text.
    /// </summary>
    public class MimeAttachmentCollection
    {
        /// <summary>
        /// Filled once by the constructor, in the order the parts appear, with nested parts in
        /// place.
        /// </summary>
        public readonly List<MimeAttachment> Attachments = new List<MimeAttachment>();

        public MimeAttachmentCollection(string body)
        {
            // Multiline lets ^ and $ match at each line, and the lazy capture followed by \s*$
            // drops trailing spaces and the carriage return, so the line "--abc  \r\n" gives
            // boundary "abc". Null input, or text without such a line, leaves Attachments empty.
            Match first = Regex.Match(body ?? "", @"^--([^\r\n]+?)\s*$", RegexOptions.Multiline);
            if (first.Success)
                ParseMultipart(body, first.Groups[1].Value);
        }

        private void ParseMultipart(string body, string boundary)
        {
            // For example, "pre\r\n--abc\r\nA\r\n--abc--" splits into "pre\r\n", "\r\nA\r\n" and
            // "--", so one part is parsed and the loop stops at the closing marker. A last part
            // with no closing marker after it is still parsed.
            string[] parts = body.Split(new[] { "--" + boundary }, StringSplitOptions.None);
            // parts[0] is the preamble; the part after the closing "--boundary--" starts with "--"
            for (int i = 1; i < parts.Length; i++)
            {
                if (parts[i].StartsWith("--"))
                    break;
                ParsePart(parts[i]);
            }
        }

        private void ParsePart(string part)
        {
            // Drops the line break that ended the boundary line, so the headers start at the first
            // character.
            part = part.TrimStart('\r', '\n');
            int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            int sepLength = 4;
            // Bare LF line endings are accepted too. Without any blank line the whole part counts
            // as headers and the content is empty.
            if (split < 0)
            {
                split = part.IndexOf("\n\n", StringComparison.Ordinal);
                sepLength = 2;
            }
            string headerText = split < 0 ? part : part.Substring(0, split);
            string content = split < 0 ? "" : part.Substring(split + sepLength);
            // The final line break belongs to the next boundary line, not to the content, so
            // "hi\r\n" becomes "hi".
            if (content.EndsWith("\r\n"))
                content = content.Substring(0, content.Length - 2);
            else if (content.EndsWith("\n"))
                content = content.Substring(0, content.Length - 1);

            // unfold continued header lines, then read "Name: value" lines
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Continuation lines starting with a space or tab are joined with one space; lines are
            // then split on LF and Trim removes the CR. A header repeated later overwrites the
            // earlier one, and lines with no colon after the first character are skipped.
            foreach (string line in Regex.Replace(headerText, @"\r?\n[ \t]+", " ").Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }

            string contentType = Header(headers, "Content-Type");
            // A nested multipart is opened with its own boundary and yields no attachment itself;
            // without a boundary parameter its content is dropped.
            if (contentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
            {
                string boundary = Parameter(contentType, "boundary");
                if (boundary != null)
                    ParseMultipart(content, boundary);
                return;
            }

            // Only the media type is kept, so "image/jpeg; name=a.jpg" gives "image/jpeg", and the
            // Content-ID loses its angle brackets, so "<img1>" gives "img1".
            MimeAttachment attachment = new MimeAttachment
            {
                ContentType = contentType.Split(';')[0].Trim(),
                ContentId = Header(headers, "Content-ID").Trim('<', '>')
            };
            // The first match wins: name in Content-Type, then filename in Content-Disposition,
            // then Content-Location, then the Content-ID. With none of them the name stays null.
            attachment.Name = Parameter(contentType, "name")
                ?? Parameter(Header(headers, "Content-Disposition"), "filename")
                ?? NullIfEmpty(Header(headers, "Content-Location"))
                ?? NullIfEmpty(attachment.ContentId);

            string encoding = Header(headers, "Content-Transfer-Encoding").ToLowerInvariant();
            // Base64 may be wrapped over several lines, so all whitespace is removed first. Any
            // other or absent encoding, such as 7bit or binary, is stored as the UTF-8 bytes of
            // the text.
            if (encoding == "base64")
                attachment.DecodedContent = Convert.FromBase64String(Regex.Replace(content, @"\s", ""));
            else if (encoding == "quoted-printable")
                attachment.DecodedContent = DecodeQuotedPrintable(content);
            else
                attachment.DecodedContent = Encoding.UTF8.GetBytes(content);
            Attachments.Add(attachment);
        }

        private static string Header(Dictionary<string, string> headers, string name)
        {
            string value;
            return headers.TryGetValue(name, out value) ? value : "";
        }

        /// <summary>
        /// The value of a header parameter such as name="a.jpg"; null when it is missing.
        /// </summary>
        private static string Parameter(string header, string name)
        {
            // The parameter must follow a semicolon, so the media type itself is never matched. A
            // quoted value may hold spaces and semicolons ('; name="a b.jpg"' gives "a b.jpg" from
            // group 2), while an unquoted value ends at a semicolon or whitespace (group 1).
            Match m = Regex.Match(header ?? "", @";\s*" + name + @"\s*=\s*(""([^""]*)""|[^;\s]+)", RegexOptions.IgnoreCase);
            if (!m.Success)
                return null;
            return m.Groups[2].Success ? m.Groups[2].Value : m.Groups[1].Value;
        }

        private static string NullIfEmpty(string s)
        {
            return string.IsNullOrEmpty(s) ? null : s;
        }

        private static byte[] DecodeQuotedPrintable(string text)
        {
            List<byte> bytes = new List<byte>();
            // Soft line breaks ("=" at the end of a line) are removed first, so the lines join
            // before escapes are read.
            text = Regex.Replace(text, @"=\r?\n", "");
            for (int i = 0; i < text.Length; i++)
            {
                // Only "=" followed by two hex digits is decoded, so "a=3Db" gives the bytes of
                // "a=b". Any other character, including a lone "=" or one with fewer than two
                // characters after it, is kept and written as UTF-8.
                if (text[i] == '=' && i + 2 < text.Length && Uri.IsHexDigit(text[i + 1]) && Uri.IsHexDigit(text[i + 2]))
                {
                    bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    bytes.AddRange(Encoding.UTF8.GetBytes(text[i].ToString()));
                }
            }
            return bytes.ToArray();
        }
    }
}
