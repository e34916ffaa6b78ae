/*
 * Produces the BODY and BODY.PEEK responses. With no [section], the result is a body structure;
 * with an empty section, the raw message. Otherwise the section is split into a part specifier and
 * an optional field list, which select headers, chosen or excluded header fields, the encoded
 * body, or part 1. The result is then cut by an optional start.length range, the message is marked
 * Seen through an overridable hook, and the data is sent as an IMAP literal.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Ozeki.EmailParser;

namespace Ozeki
{
    internal class OzImapFetchDataItem_Body : OzImapFetchDataItem
    {
        
        /// <summary>
        /// Holds null when the request had no brackets, an empty string for BODY[], and otherwise
        /// the upper-cased text between the brackets.
        /// </summary>
        private string _sectionVal;
        /// <summary>
        /// Holds the text between the angle brackets, expected in the form start.length.
        /// </summary>
        private string _partialVal;

        /// <summary>
        /// Splits a section into its specifier and an optional parenthesised field list. For
        /// example, "HEADER.FIELDS (FROM SUBJECT)" gives HEADER.FIELDS and (FROM SUBJECT).
        /// </summary>
        private const string REGEX_SECTION_PARSER = @"([A-Z.0-9]+)[ ]*([\(].*[\)])?$";

        public override bool IsSectionParamSupported
        {
            get
            {
                return true;
            }
        }

        public override void SetSectionVal(string sectionVal)
        {
            _sectionVal = sectionVal;
        }

        public override bool IsPartialParamSupported
        {
            get { return true; }
        }

        public override void SetPartialVal(string partialVal)
        {
            _partialVal = partialVal;
        }

        public override string CreateResponse(OzMessageDeliveryTask task, string rawEmail, OzEmailMessageParser emailMessage)
        {
            string bodyValue;

            // This branch returns before the partial range and the Seen flag are applied.
            if (_sectionVal == null)
            {
                bodyValue = OzImapFetchDataItem_BodyStructure.GetBodyStructureWithoutExtData(rawEmail, emailMessage);
                return "BODY (" + bodyValue + ")\r\n";
            }

            if (String.IsNullOrEmpty(_sectionVal))
            {
                bodyValue = rawEmail;
            } 
            else
            {
                string partSpecifier;
                string fieldNames;
                
                // An unparsable section or an unsupported specifier returns the empty string,
                // which fails the whole FETCH.
                bool ok = tryParseSection(_sectionVal, out partSpecifier, out fieldNames);
                if (!ok)
                {
                    return "";
                }

                ok = tryProcessPartSpecifier(task, emailMessage, partSpecifier, fieldNames, out bodyValue);
                if (!ok)
                {
                    return "";
                }
            }

            // The partial range is applied to the selected data, whichever branch produced it.
            bool ok2 = tryProcessPartialVal(_partialVal, bodyValue, out bodyValue);
            if (!ok2)
            {
                return "";
            }

            // This is reached only after the data was produced, so a failed section leaves the
            // flag untouched.
            SetMessageSeenFlag(task);

            var sb = new StringBuilder();
            sb.Append("BODY");
            sb.Append("[" + _sectionVal + "]");
            if ( !String.IsNullOrEmpty(_partialVal) )
            {
                // Only the start offset is echoed back. For example, "2.3" on "abcdef" gives
                // BODY[]<2> {3} followed by cde, with no trailing CRLF.
                sb.Append("<" + _partialVal.Split('.')[0] + ">"); 
            }
            // The literal counts the trailing CRLF appended below, which a partial range does not
            // get. Example: "abc" gives "{5}\r\nabc\r\n".
            string crlf = String.IsNullOrEmpty(_partialVal) ? "\r\n" : "";
            sb.Append(" {" + (Encoding.ASCII.GetBytes(bodyValue).Length + crlf.Length).ToString() + "}\r\n");
            sb.Append(bodyValue + crlf);
            return sb.ToString();
        }

        /// <summary>
        /// Adds the Seen tag and writes the task back through the session mailbox; BODY.PEEK
        /// overrides this to do nothing.
        /// </summary>
        protected virtual void SetMessageSeenFlag(OzMessageDeliveryTask task)
        {
            task.Message.Tags.AddTag("Seen");
            this.Session.Mailbox.UpdateTask(task);
        }

        private string processHeader(OzEmailMessageParser emailMessage)
        {
            return OzImapFetchDataItem_RFC822_Header.GetMessageHeaders(emailMessage);
        }

        /// <summary>
        /// Each requested name is looked up upper-cased and also written upper-cased, in request
        /// order. A name listed twice is written twice, a header with several values gives one line
        /// per value, and missing headers are skipped.
        /// </summary>
        private string processHeaderFields(OzEmailMessageParser emailMessage, string headersRequired)
        {
            var builder = new StringBuilder();
            var headers = emailMessage.Headers.AllHeaders;
            foreach (var required in headersRequired.ToUpperInvariant().Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                var rHeader = headers.GetValues(required);
                if (rHeader != null)
                {
                    foreach (var rHeaderVal in rHeader)
                    {
                        builder.Append(required + ": " + rHeaderVal);
                        builder.Append("\r\n");
                    }
                }
            }

            return builder.ToString();
        }

        private string processHeaderFieldsNot(OzEmailMessageParser emailMessage, string headersNotRequired)
        {
            var builder = new StringBuilder();
            var headers = emailMessage.Headers.AllHeaders;
            // The exclusion list is upper-cased and compared with each upper-cased stored header name.
            var exclude = headersNotRequired.ToUpperInvariant().Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                                            .ToList();

            // Unlike processHeaderFields, this writes the stored header names with their original
            // spelling.
            foreach (string headerName in headers.Keys)
            {
                if (!exclude.Contains(headerName.ToUpperInvariant()))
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
            }

            return builder.ToString();
        }

        private bool tryParseSection(string section, out string partSpecifier, out string fieldNames)
        {
            partSpecifier = null;
            fieldNames = null;

            Match m = Regex.Match(section.ToUpperInvariant(), REGEX_SECTION_PARSER);
            if (!m.Success)
            {
                return false;
            }

            partSpecifier = m.Groups[1].Value;
            // When group 2 is absent, the field list is empty.
            fieldNames = m.Groups[2].Value.TrimStart('(').TrimEnd(')');
            return true;
        }

        private bool tryProcessPartialVal(string partialVal, string data, out string dataTruncated)
        {
            dataTruncated = data;

            if (string.IsNullOrEmpty(partialVal))
            {
                // If no partial value then do not truncate data.
                return true;
            }

            // Empty data is returned as it is, even when the range text is malformed.
            if (String.IsNullOrEmpty(data))
            {
                return true;
            }

            // The range must be exactly two non-negative integers; "10" or "a.5" fails.
            var parts = partialVal.Split('.');
            if (parts.Length != 2)
            {
                return false;
            }

            int partialStart;
            if (!Int32.TryParse(parts[0], out partialStart) || partialStart < 0)
            {
                return false;
            }

            int partialLength;
            if (!Int32.TryParse(parts[1], out partialLength) || partialLength < 0)
            {
                return false;
            }

            // A start past the end yields empty data; for example, "300.10" on 250 characters.
            if (data.Length < partialStart)
            {
                dataTruncated = "";
                return true;
            }

            // The length is clamped to what remains: "240.100" on 250 characters returns the last
            // 10.
            if (partialLength > data.Length - partialStart)
            {
                partialLength = data.Length - partialStart;
            }

            dataTruncated = data.Substring(partialStart, partialLength);
            return true;
        }

        private bool tryProcessPartSpecifier(OzMessageDeliveryTask task, OzEmailMessageParser emailMessage, string partSpecifier, string fieldNames, out string data)
        {
            // HEADER, HEADER.FIELDS, HEADER.FIELDS.NOT and TEXT always succeed, and MIME always
            // fails. Anything else is tried as a part number and fails when that gives nothing.
            switch(partSpecifier.ToUpperInvariant())
            {
                case "HEADER" :
                    data = processHeader(emailMessage);
                    return true;
                case "HEADER.FIELDS" :
                    data = processHeaderFields(emailMessage, fieldNames);
                    return true;
                case "HEADER.FIELDS.NOT":
                    data = processHeaderFieldsNot(emailMessage, fieldNames);
                    return true;
                case "TEXT":
                    data = processText(task);
                    return true;
                case "MIME":
                    data = null;
                    return false;
                default:
                    data = processPartNumber(partSpecifier.ToUpperInvariant(), task);
                    if (String.IsNullOrEmpty(data))
                    {
                        return false;
                    }
                    break;
            }
                    
            return true;
        }

        private string processText(OzMessageDeliveryTask task)
        {
            string body = OzEmailServerCommon.GetMessageBodyEncoded(task);
            return body;
        }

        private string processPartNumber(string partNumber, OzMessageDeliveryTask task)
        {
            // Only part 1 is served, as the encoded body. For example, "2" or "1.1" yields an
            // empty string and so fails the fetch.
            if (partNumber != "1") // Top  level message part has no substructure.
            {
                return "";
            }

            string body = OzEmailServerCommon.GetMessageBodyEncoded(task);

            return body;
        }
    }
}
