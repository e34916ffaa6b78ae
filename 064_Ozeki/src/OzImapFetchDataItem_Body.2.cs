/*
 * Builds the FETCH BODY data item for one message. A section that is neither null nor empty is
 * split into a part specifier and an optional field list, which select all headers, some headers,
 * the headers minus some, or the encoded text. An optional origin.count range then trims that
 * data. The message is tagged Seen and saved, and the data is framed as a literal with a byte
 * count. Each failure returns an empty string instead of an error reply.
 */
using Ozeki.EmailParser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Ozeki
{
    /// <summary>
    /// FETCH BODY: no section gives the body structure, an empty section gives the whole raw
    /// message, and otherwise a section and an optional &lt;origin.count&gt; range pick the data.
    /// </summary>
    internal class OzImapFetchDataItem_Body : OzImapFetchDataItem
    {
        // the regex describes the srection's grammar, but it does not parse its all parts
        private const string REGEX_SECTION_PARSER = @"([A-Z.0-9]+)[ ]*([\(].*[\)])?$";

        /// <summary>
        /// Section text as the client sent it: null when the request had no brackets, and empty for
        /// BODY[].
        /// </summary>
        private string _sectionVal;
        /// <summary>
        /// Range text in origin.count form, or null or empty when no range was given.
        /// </summary>
        private string _partialVal;

        private string processHeader(OzEmailMessageParser emailMessage)
        {
            return OzImapFetchDataItem_RFC822_Header.GetMessageHeaders(emailMessage);
        }

        /// <summary>
        /// Each requested name is upper-cased, looked up, and written back in that upper-case form,
        /// one line per value, in the client's order. Names the message lacks are skipped. For
        /// example, "date From" gives lines that start with "DATE: " and "FROM: ".
        /// </summary>
        private string processHeaderFields(OzEmailMessageParser emailMessage, string headersRequired)
        {
            StringBuilder sb = new StringBuilder();

            // warning: message headers can occur several times
            System.Collections.Specialized.NameValueCollection allHeaders = emailMessage.Headers.AllHeaders;

            foreach (string headerKey in headersRequired.ToUpperInvariant().Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] headerValues = allHeaders.GetValues(headerKey);
                if (headerValues == null)
                {
                    continue;
                }

                foreach (string headerValue in headerValues)
                {
                    sb.Append(headerKey + ": " + headerValue);
                    sb.Append("\r\n");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes every header whose upper-cased name is not in the exclusion list. Names keep
        /// their original spelling and the collection's order. Splitting with a null separator
        /// splits on any whitespace and drops empty entries.
        /// </summary>
        private string processHeaderFieldsNot(OzEmailMessageParser emailMessage, string headersNotRequired)
        {
            StringBuilder sb = new StringBuilder();

            // warning: message headers can occur several times
            System.Collections.Specialized.NameValueCollection allHeaders = emailMessage.Headers.AllHeaders;

            List<string> headersNotRequiredList = headersNotRequired.ToUpperInvariant().Split((char[])null, StringSplitOptions.RemoveEmptyEntries).ToList();

            foreach (string headerKey in allHeaders.Keys)
            {
                if(headersNotRequiredList.Contains(headerKey.ToUpperInvariant()))
                {
                    continue;
                }

                string[] headerValues = allHeaders.GetValues(headerKey);
                if (headerValues == null)
                {
                    continue;
                }

                foreach (string headerValue in headerValues)
                {
                    sb.Append(headerKey + ": " + headerValue);
                    sb.Append("\r\n");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// The range is an origin and an octet count, and the count is clamped to the data left. For example,
        /// "2.10" on "abcdef" gives "cdef", while a start past the end gives an empty string.
        /// </summary>
        private bool tryProcessPartialVal(string partialVal, string data, out string dataTruncated)
        {
            dataTruncated = data;

            if (string.IsNullOrEmpty(partialVal))
            {
                return true;
            }

            if(string.IsNullOrEmpty(data))
            {
                return true;
            }

            // format: <origin>.<count>
            string[] splittedPartialVal = partialVal.Split('.');
            if(splittedPartialVal.Length != 2)
            {
                return false;
            }

            int partialStartIdx;
            if(!int.TryParse(splittedPartialVal[0], out partialStartIdx))
            {
                return false;
            }

            int partialEndIdx;
            if(!int.TryParse(splittedPartialVal[1], out partialEndIdx))
            {
                return false;
            }

            // A negative origin or count fails the whole item.
            if(partialStartIdx < 0 || partialEndIdx < 0)
            {
                return false;
            }

            // A start equal to the length does not stop here. It reaches the clamp below, which
            // sets the count to 0, so Substring returns "". For example, origin 6 on "abcdef"
            // gives "".
            if(data.Length < partialStartIdx)
            {
                dataTruncated = "";
                return true;
            }

            if (data.Length - partialStartIdx < partialEndIdx)
            {
                partialEndIdx = data.Length - partialStartIdx;
            }

            dataTruncated = data.Substring(partialStartIdx, partialEndIdx);
            return true;
        }

        /// <summary>
        /// The section is upper-cased and then matched. Group 1 is the part specifier, and group 2
        /// is the optional parenthesized list with its outer parentheses removed. For example,
        /// "header.fields (date from)" gives "HEADER.FIELDS" and "DATE FROM". With no list,
        /// fieldNames is "".
        /// </summary>
        private bool tryParseSection(string section, out string partSpecifier, out string fieldNames)
        {
            partSpecifier = null;
            fieldNames = null;
            Match regexMatch = Regex.Match(section.ToUpperInvariant(), REGEX_SECTION_PARSER);
            if (!regexMatch.Success)
            {
                return false;
            }
            partSpecifier = regexMatch.Groups[1].Value;
            fieldNames = regexMatch.Groups[2].Value.TrimStart('(').TrimEnd(')');
            return true;
        }

        /// <summary>
        /// MIME is refused. Any other unnamed specifier is treated as a part number and fails when
        /// it gives no data.
        /// </summary>
        private bool tryProcessPartSpecifier(OzMessageDeliveryTask task, OzEmailMessageParser emailMessage, string partSpecifier, string fieldNames, out string data)
        {
            string partSpecifierOp = partSpecifier.ToUpperInvariant();
            switch(partSpecifierOp)
            {
                case "HEADER":
                    data = processHeader(emailMessage);
                    break;
                case "HEADER.FIELDS":
                    data = processHeaderFields(emailMessage, fieldNames);
                    break;
                case "HEADER.FIELDS.NOT":
                    data = processHeaderFieldsNot(emailMessage, fieldNames);
                    break;
                case "TEXT":
                    data = processText(task);
                    break;
                case "MIME":
                    data = null;
                    return false;
                default:
                {
                    data = processPartNumber(partSpecifierOp, task);
                    if (string.IsNullOrEmpty(data))
                    {
                        return false;
                    }
                    break;
                }
            }
            return true;
        }

        private string processText(OzMessageDeliveryTask task)
        {
            return OzEmailServerCommon.GetMessageBodyEncoded(task);
        }

        /// <summary>
        /// The message is handled as a single part, so only part "1" gives data, the same encoded
        /// text as TEXT. Every other number gives "", which the caller treats as a failure.
        /// </summary>
        private string processPartNumber(string partNumber, OzMessageDeliveryTask task)
        {
            if(partNumber != "1")
            {
                return "";
            }

            return OzEmailServerCommon.GetMessageBodyEncoded(task);
        }

        public override bool IsSectionParamSupported
        {
            // specifies a part number or text section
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
            get
            {
                return true;
            }
        }

        public override void SetPartialVal(string partialVal)
        {
            _partialVal = partialVal;
        }

        // response format example:
        //  * 12 FETCH (BODY[HEADER.FIELDS (DATE FROM)] {54}\r\n
        //<header lines>\r\n
        //\r\n
        //)\r\n
        // A088 OK FETCH completed

        public override string CreateResponse(OzMessageDeliveryTask task, string rawEmail, OzEmailMessageParser emailMessage)
        {
            // a010 FETCH 2 body[]
            if (_sectionVal == null)
            {
                // With no section, the reply is the body structure without extension data, and the
                // message is not marked Seen.
                string bodyStructure = OzImapFetchDataItem_BodyStructure.GetBodyStructureWithoutExtData(rawEmail, emailMessage);
                return "BODY (" + bodyStructure + ")\r\n";
            }

            string data;
            if (string.IsNullOrEmpty(_sectionVal))
            {
                // BODY[] sends the raw message unchanged, before any range is applied.
                data = rawEmail;
            }
            else
            {
                string partSpecifier;
                string fieldNames;
                if(!tryParseSection(_sectionVal, out partSpecifier, out fieldNames))
                {
                    // Parse and lookup failures leave this item out of the response by returning
                    // an empty string.
                    return "";
                }
                if(!tryProcessPartSpecifier(task, emailMessage, partSpecifier, fieldNames, out data))
                {
                    return "";
                }
            }

            if(!tryProcessPartialVal(_partialVal, data, out data))
            {
                return "";
            }

            // Only successful section fetches tag the message Seen, and the mailbox is updated at
            // once.
            SetMessageSeenFlag(task);

            StringBuilder sb = new StringBuilder();
            sb.Append("BODY");
            sb.Append("[" + _sectionVal + "]");
            if (!string.IsNullOrEmpty(_partialVal))
            {
                // Only the origin is repeated in the label. For example, a range of "0.100" is
                // labelled BODY[...]<0>.
                sb.Append("<" + _partialVal.Split('.')[0] + ">");
            }
            // The literal size counts ASCII bytes plus the 2 bytes of the trailing CRLF, which a
            // partial range does not get. Any non-ASCII character is counted as one byte.
            string crlf = string.IsNullOrEmpty(_partialVal) ? "\r\n" : "";
            sb.Append(" {" + (Encoding.ASCII.GetBytes(data).Length + crlf.Length).ToString() + "}\r\n");
            sb.Append(data + crlf);
            return sb.ToString();
        }

        /// <summary>
        /// Virtual, so a subclass can change or skip how the message is marked.
        /// </summary>
        protected virtual void SetMessageSeenFlag(OzMessageDeliveryTask task)
        {
            task.Message.Tags.AddTag("Seen");
            Session.Mailbox.UpdateTask(task);
        }
    }
}
