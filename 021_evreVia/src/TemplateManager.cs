/*
 * Writes MM7 SOAP messages as strings by appending text. Both MakeMessage overloads build a body,
 * SubmitReq for outgoing messages or Response for answers, and wrap it with Envelope, which adds
 * the TransactionID header and any operator XML. Namespace turns the schema name into the
 * namespace that both the header and the body use. Values are escaped through X, and Element
 * leaves out empty ones. Bodies put CRLF after each element, so Envelope can keep the line breaks
 * for indented output or strip them to give a single line.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using CyneTra;

namespace evreVia
{
    /// <summary>
    /// Builds the SOAP envelopes of MM7 (3GPP TS 23.140): the SubmitReq the driver sends, and
    /// the DeliverRsp / DeliveryReportRsp it answers the MMSC's requests with. The schema name
    /// (e.g. "REL-5-MM7-1-2") gives the MM7 namespace; carrier specific names use the release
    /// they start with, or REL-5-MM7-1-2.
    /// </summary>
    public static class TemplateManager
    {
        private const string SchemaBase = "http://www.3gpp.org/ftp/Specs/archive/23_series/23.140/schema/";

        /// <summary>
        /// The answer of the given type to a request of the MMSC.
        /// </summary>
        public static string MakeMessage(Mm7Message msg, string schema, bool indent, Mm7MessageType type)
        {
            string body;
            // Each response type maps to its MM7 element name; any other type, including a request
            // type, yields a SubmitReq with no operator header.
            switch (type)
            {
                case Mm7MessageType.MessageResponse:
                    body = Response("DeliverRsp", msg, schema);
                    break;
                case Mm7MessageType.DeliveryReportResponse:
                    body = Response("DeliveryReportRsp", msg, schema);
                    break;
                case Mm7MessageType.ReadReplyResponse:
                    body = Response("ReadReplyRsp", msg, schema);
                    break;
                default:
                    body = SubmitReq(msg, schema);
                    break;
            }
            return Envelope(msg, schema, "", body, indent);
        }

        /// <summary>
        /// The SubmitReq of the message; customXml (tags of the operator) goes into the SOAP header.
        /// </summary>
        public static string MakeMessage(Mm7Message msg, string schema, bool indent, string customXml)
        {
            // Null customXml is treated as none.
            return Envelope(msg, schema, customXml ?? "", SubmitReq(msg, schema), indent);
        }

        public static string Namespace(string schema)
        {
            // "REL-6-MM7-1-4" is used whole and "REL-5-MM7-1-2-x" is cut to "REL-5-MM7-1-2". Null,
            // or a name that does not start with a release, gets REL-5-MM7-1-2. The result is
            // appended to SchemaBase.
            Match release = Regex.Match(schema ?? "", @"^REL-\d+-MM7-\d+-\d+");
            return SchemaBase + (release.Success ? release.Value : "REL-5-MM7-1-2");
        }

        private static string Envelope(Mm7Message msg, string schema, string customXml, string body, bool indent)
        {
            // Without indent, nl is empty and the body's CRLFs are removed, so the whole envelope
            // is one line.
            string nl = indent ? "\r\n" : "";
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>").Append(nl);
            sb.Append("<env:Envelope xmlns:env=\"http://schemas.xmlsoap.org/soap/envelope/\">").Append(nl);
            sb.Append("<env:Header>").Append(nl);
            // mustUnderstand="1" obliges the receiver to process the TransactionID. The
            // transaction id is escaped; the namespace is not.
            sb.Append("<mm7:TransactionID xmlns:mm7=\"").Append(Namespace(schema)).Append("\" env:mustUnderstand=\"1\">")
              .Append(X(msg.TransactionId)).Append("</mm7:TransactionID>").Append(nl);
            // customXml is inserted as written, so it must already be well-formed XML.
            if (customXml.Length > 0)
                sb.Append(customXml).Append(nl);
            sb.Append("</env:Header>").Append(nl);
            sb.Append("<env:Body>").Append(nl);
            sb.Append(indent ? body : body.Replace("\r\n", ""));
            sb.Append("</env:Body>").Append(nl);
            sb.Append("</env:Envelope>");
            return sb.ToString();
        }

        private static string SubmitReq(Mm7Message msg, string schema)
        {
            StringBuilder sb = new StringBuilder();
            // Elements follow the order of the SubmitReq definition; keep that order when adding
            // elements.
            sb.Append("<SubmitReq xmlns=\"").Append(Namespace(schema)).Append("\">\r\n");
            Element(sb, "MM7Version", Version(msg));
            sb.Append("<SenderIdentification>\r\n");
            Element(sb, "VASPID", msg.VASPID);
            Element(sb, "VASID", msg.VASID);
            // An empty sender leaves out SenderAddress, while VASPID and VASID are still written
            // when set.
            if (msg.Sender.Length > 0)
                sb.Append("<SenderAddress><Number>").Append(X(Number(msg, msg.Sender))).Append("</Number></SenderAddress>\r\n");
            sb.Append("</SenderIdentification>\r\n");
            // Only one To recipient is written.
            sb.Append("<Recipients><To><Number>").Append(X(Number(msg, msg.Recipient))).Append("</Number></To></Recipients>\r\n");
            Element(sb, "ServiceCode", msg.ServiceCode);
            Element(sb, "LinkedID", msg.LinkedId);
            Element(sb, "MessageClass", Capitalized(msg.MessageClass));
            // Dates give local time with its offset, such as 14:05:00+02:00 after the date.
            // Because the formatted text is never empty, TimeStamp and ExpiryDate are always
            // written.
            Element(sb, "TimeStamp", msg.Date.ToString("yyyy-MM-dd'T'HH:mm:sszzz"));
            Element(sb, "ExpiryDate", msg.Expiry.ToString("yyyy-MM-dd'T'HH:mm:sszzz"));
            Element(sb, "DeliveryReport", msg.DeliveryReport ? "true" : "false");
            Element(sb, "ReadReply", msg.ReadReply ? "true" : "false");
            Element(sb, "Priority", Capitalized(msg.Priority));
            Element(sb, "Subject", msg.Subject);
            // The cid: link names the Content-ID of the content part that carries the message
            // itself.
            sb.Append("<Content href=\"cid:").Append(X(msg.ContentId)).Append("\" allowAdaptations=\"true\"/>\r\n");
            sb.Append("</SubmitReq>\r\n");
            return sb.ToString();
        }

        private static string Response(string name, Mm7Message msg, string schema)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('<').Append(name).Append(" xmlns=\"").Append(Namespace(schema)).Append("\">\r\n");
            Element(sb, "MM7Version", Version(msg));
            sb.Append("<Status>\r\n");
            // Without a StatusText, codes below 2000 (for example 1000) give "Success". Higher
            // codes give the name of the matching OzMm7StatusCode member, or the number when no
            // member has that value.
            Element(sb, "StatusCode", msg.StatusCode.ToString());
            Element(sb, "StatusText", msg.StatusText.Length > 0 ? msg.StatusText : (msg.StatusCode < 2000 ? "Success" : ((OzMm7StatusCode)msg.StatusCode).ToString()));
            sb.Append("</Status>\r\n");
            sb.Append("</").Append(name).Append(">\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// A plain number with SimpleNumberFormat, else the address form "number/TYPE=PLMN".
        /// </summary>
        private static string Number(Mm7Message msg, string number)
        {
            // "12345" becomes "12345/TYPE=PLMN". A number that already contains "/TYPE=", or any
            // number with SimpleNumberFormat set, is sent unchanged.
            if (msg.SimpleNumberFormat || number.Contains("/TYPE="))
                return number;
            return number + "/TYPE=PLMN";
        }

        private static string Version(Mm7Message msg)
        {
            // An empty Version falls back to "5.3.0".
            return msg.Version.Length > 0 ? msg.Version : "5.3.0";
        }

        private static string Capitalized(string s)
        {
            if (string.IsNullOrEmpty(s))
                return "";
            // "INFORMATIONAL" and "informational" both become "Informational"; a one-letter value
            // is just upper-cased.
            return char.ToUpperInvariant(s[0]) + s.Substring(1).ToLowerInvariant();
        }

        /// <summary>
        /// Empty values are left out, as the optional elements of MM7 may be.
        /// </summary>
        private static void Element(StringBuilder sb, string name, string value)
        {
            // Whitespace counts as a value and is written.
            if (string.IsNullOrEmpty(value))
                return;
            sb.Append('<').Append(name).Append('>').Append(X(value)).Append("</").Append(name).Append(">\r\n");
        }

        private static string X(string s)
        {
            return CyneTraXml.XmlEncode(s);
        }
    }
}
