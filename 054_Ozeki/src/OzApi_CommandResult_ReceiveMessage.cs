/*
 * Holds the messages returned by a receivemessage command and writes them out in four response
 * formats: JSON, XML, URL-encoded form data and an HTML page. AddMessage collects messages into
 * one private list, and every formatter walks that list in insertion order. Each public output
 * method wraps a private body builder with start and end pieces supplied by the base result class.
 * All formats emit the same six fields, and string values are escaped by each format's own
 * encoder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Represents result of command receivemessage
    /// </summary>
    [DataContract]
    public class OzApi_CommandResult_ReceiveMessage : OzApi_CommandResult
    {
        /// <summary>
        /// Message container
        /// </summary>
        private List<OzMessage> _messages;
        #region Json
        /// <summary>
        /// Builds the JSON envelope around a single "message" array. An empty list gives an array
        /// with no entries, whereas the HTML and XML forms print a notice instead.
        /// </summary>
        public override string ToJson()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(JsonStart("receivemessage"));
            sb.Append(messagesToJson() + "\n");
            sb.Append(JsonEnd());
            return sb.ToString();
        }

        private string messagesToJson()
        {
            List<string> messages = new List<string>();
            foreach (OzMessage m in _messages)
            {
                string receivedMsg = MessageToJson(m);
                messages.Add(receivedMsg);
            }

            // Per-message objects are joined with a comma and a newline. Two messages give
            // {...},\n{...} between the brackets, and a single message gets no separator.
            return "\t\t\t\"message\": " + "[" + "\n" + string.Join(",\n", messages) + "\n" + "\t\t\t]";
        }
        private static string MessageToJson(OzMessage msg)
        {
            // Only the last key, receivedtime, passes false to JsonKeyValue. The sent time uses
            // the fixed yyyy-MM-dd HH:mm:ss pattern, while the received time is taken from
            // ReceivedDateString as it is.
            return "\t\t\t\t{" + "\n" +
            "\t\t" + JsonKeyValue("messageid", msg.ID, true) +
            "\t\t" + JsonKeyValue("originator", msg.FromAddress, true) +
            "\t\t" + JsonKeyValue("recipient", msg.ToAddress, true) +
            "\t\t" + JsonKeyValue("messagedata", msg.Text, true) +
            "\t\t" + JsonKeyValue("senttime", msg.SubmittedDate.ToString("yyyy-MM-dd HH:mm:ss"), true) +
            "\t\t" + JsonKeyValue("receivedtime", msg.ReceivedDateString, false) + "\t\t\t\t}";
        }
        #endregion

        #region constructor

        public OzApi_CommandResult_ReceiveMessage()
            : base()
        {
            // Creating the list here lets every formatter iterate it even if AddMessage is never
            // called.
            _messages = new List<OzMessage>();
        }
        #endregion

        /// <summary>
        /// Adds a message to the message container
        /// </summary>
        /// <param name="message">The message</param>
        public void AddMessage(OzMessage message)
        {
            // Nothing is filtered here, so every added message is written out by each formatter,
            // in the order it was added.
            _messages.Add(message);
        }

        public override string GetExampleXmlResponse()
        {
            // The example is fixed text with two sample messages and does not read the collected
            // list. Only the DTD location is filled into the {0} slot of the DOCTYPE.
            string dtd = DTDUrlResponse("receivemessage_response.xml");
            return String.Format(@"
<?xml version=""1.0"" encoding=""UTF-8""?>
<!DOCTYPE response PUBLIC ""-//OZEKI//DTD XML 1.0//EN"" ""{0}"">
<response>
   <action>receivemessage</action>
   <data>
      <message>
         <messageid>ERFAV23D</messageid>
         <originator>06301234567</originator>
         <recipient>06201112222</recipient>
         <messagetype>SMS:TEXT</messagetype>
         <messagedata>Hello world</messagedata>
         <senttime>2008-01-16 10:04:00</senttime>
         <receivedtime>2008-01-18 20:58:04</receivedtime>
      </message>
      <message>
         <messageid>GYT4455D</messageid>
         <originator>06209994444</originator>
         <recipient>06201112222</recipient>
         <messagetype>SMS:TEXT</messagetype>
         <messagedata>Second message</messagedata>
         <senttime>2008-01-16 10:08:00</senttime>
         <receivedtime>2008-01-18 20:58:05</receivedtime>
      </message>
   </data>
</response>
", dtd);
        }

        private string messageToHtml()
        {
            // An empty list returns a plain notice instead of fields, and ToString places that
            // notice in the page body.
            if (_messages.Count == 0)
                return "No more messages.";
            StringBuilder sb = new StringBuilder();
            foreach (OzMessage msg in _messages)
            {
                // Each string field is HTML-encoded before it goes into the page. Every line ends
                // with a br tag so each field shows on its own line, and an extra br separates
                // messages.
                sb.AppendLine("Message ID: " + WebUtility.HtmlEncode(msg.ID) + "<br>");
                sb.AppendLine("Originator: " + WebUtility.HtmlEncode(msg.FromAddress) + "<br>");
                sb.AppendLine("Recipient: " + WebUtility.HtmlEncode(msg.ToAddress) + "<br>");
                sb.AppendLine("Message data: " + WebUtility.HtmlEncode(msg.Text) + "<br>");
                sb.AppendLine("Senttime: " + msg.SubmittedDate.ToString("yyyy-MM-dd HH:mm:ss") + "<br>");
                sb.AppendLine("Receivedtime: " + WebUtility.HtmlEncode(msg.ReceivedDateString) + "<br>");
                sb.AppendLine("<br>");
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<HTML><HEAD><TITLE>SMS</TITLE><BODY>");
            sb.Append(messageToHtml());
            sb.Append("</BODY></HTML>");
            return sb.ToString();
        }
        private string messagesToUrl()
        {
            StringBuilder sb = new StringBuilder();
            Dictionary<string, string> dict = new Dictionary<string, string>();
            int id = 0;
            foreach (OzMessage msg in _messages)
            {
                // Keys carry the message's zero-based position: the first message gives
                // messageid0, originator0 and so on, the second gives messageid1. This keeps the
                // keys unique, since Dictionary.Add throws on a repeated key.
                dict.Add(string.Format("messageid{0}", id), CyneTraStrings.UrlEncode(msg.ID));
                dict.Add(string.Format("originator{0}", id), CyneTraStrings.UrlEncode(msg.FromAddress));
                dict.Add(string.Format("recipient{0}", id), CyneTraStrings.UrlEncode(msg.ToAddress));
                dict.Add(string.Format("messagedata{0}", id), CyneTraStrings.UrlEncode(msg.Text));
                dict.Add(string.Format("senttime{0}", id), CyneTraStrings.UrlEncode(msg.SubmittedDate.ToString("yyyy-MM-dd HH:mm:ss")));
                dict.Add(string.Format("receivedtime{0}", id), CyneTraStrings.UrlEncode(msg.ReceivedDateString));
                id++;
            }

            // Each pair is written as key=value, and pairs are separated by ampersands. A pair
            // whose encoded value is null or empty contributes an empty string rather than its
            // key.
            return string.Join("&", dict.Select(x => String.IsNullOrEmpty(x.Value) ? string.Empty : x.Key + "=" + x.Value));

        }
        public override string ToUrlEndoded()
        {
            // The joined pair list follows the data= prefix directly, for example
            // data=messageid0=A1&originator0=...
            return "data=" + messagesToUrl();
        }

        private string messagesToXml()
        {
            // With no messages, a single message element holding a notice is returned, so the data
            // section is never empty.
            if (_messages.Count == 0)
                return "\t\t<message>No more messages.</message>";
            StringBuilder sb = new StringBuilder();
            foreach (OzMessage msg in _messages)
            {
                sb.AppendLine("\t\t<message>");
                // String fields go through XmlStringEncode. The sent time is written as formatted,
                // and the received time is written as ReceivedDateString returns it.
                sb.AppendLine("\t\t\t<messageid>" + CyneTraStrings.XmlStringEncode(msg.ID) + "</messageid>");
                sb.AppendLine("\t\t\t<originator>" + CyneTraStrings.XmlStringEncode(msg.FromAddress) + "</originator>");
                sb.AppendLine("\t\t\t<recipient>" + CyneTraStrings.XmlStringEncode(msg.ToAddress) + "</recipient>");
                sb.AppendLine("\t\t\t<messagedata>" + CyneTraStrings.XmlStringEncode(msg.Text) + "</messagedata>");
                sb.AppendLine("\t\t\t<senttime>" + msg.SubmittedDate.ToString("yyyy-MM-dd HH:mm:ss") + "</senttime>");
                sb.AppendLine("\t\t\t<receivedtime>" + msg.ReceivedDateString + "</receivedtime>");
                sb.AppendLine("\t\t</message>");
            }
            return sb.ToString();
        }
        public override string ToXml(bool includeDTDDeclaration)
        {
            StringBuilder sb = new StringBuilder();

            // XMLStart always receives the DTD location, but includeDTDDeclaration controls
            // whether it is used.
            sb.AppendLine(XMLStart("receivemessage", includeDTDDeclaration, DTDUrlResponse("receivemessage_response.xml")));
            sb.AppendLine(messagesToXml());
            sb.Append(XMLEnd());
            return sb.ToString();
        }

    }
}
