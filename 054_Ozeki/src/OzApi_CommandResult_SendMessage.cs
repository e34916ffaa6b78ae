/*
 * Holds the outcome of each message in a send request and writes it as HTML, JSON or XML for the
 * HTTP response. The send command adds one entry to Messages per requested message, and sets
 * messageCountPresent when the request carried a messagecount parameter. The JSON and XML writers
 * share one naming rule. A lone message gets names with no suffix unless messageCountPresent is
 * set. Several messages get names suffixed with their zero-based position, such as acceptreport0
 * and acceptreport1. The originator element is written only when it has content.
 */
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using Ozeki.Common;

namespace Ozeki;

[DataContract]
public class OzApi_CommandResult_SendMessage : OzApi_CommandResult
{
    /// <summary>
    /// Set by the send command when the request had a messagecount parameter. It makes a single
    /// result use index 0 instead of no suffix, so a client that sent indexed parameters gets
    /// indexed names back.
    /// </summary>
    public bool messageCountPresent = false;
    
    /// <summary>
    /// Holds one entry per requested message in request order, rejected ones included, so the index
    /// written to the output is the message's position in the request.
    /// </summary>
    public List<OzHttpSendMessage> Messages;

    public OzApi_CommandResult_SendMessage()
    {
        Messages = new List<OzHttpSendMessage>();
    }

    /// <summary>
    /// Returns a fixed sample response for one accepted message; only the DTD location is computed.
    /// </summary>
    public override string GetExampleXmlResponse()
    {
        var dtdPath = DTDUrlResponse("sendmessage_response.xml");

        var exampleXmlResponse = $@"<?xml version=""1.0"" encoding=""UTF-8""?>
<!DOCTYPE response PUBLIC ""-//OZEKI//DTD XML 1.0//EN"" ""{dtdPath}"">
<response>
   <action>sendmessage</action>
   <data>
        <acceptreport>
			<statuscode>0</statuscode>
			<statusmessage>Message accepted for delivery</statusmessage>
			<messageid>81292b65-6eec-45ef-bb2b-e9504c085e17</messageid>
			<recipient>06201234567</recipient>
		</acceptreport>
   </data>
</response>";
        return exampleXmlResponse;
    }

    public override string ToString()
    {
        var ret = new StringBuilder();
        // Writes each message's fields separated by line breaks. The string fields are
        // HTML-encoded and the numeric status code is written as is.
        ret.Append("<HTML><HEAD><TITLE>SMS</TITLE><BODY>");

        foreach (var item in Messages)
        {
            ret.Append($"Status code: {item.StatusCode}<br>");
            ret.Append("Status message: " + WebUtility.HtmlEncode(item.StatusMessage) + "<br>");
            ret.Append("Message ID: " + WebUtility.HtmlEncode(item.MessageID) + "<br>");
            ret.Append("Recipient: " + WebUtility.HtmlEncode(item.Recipient) + "<br>");
        }

        ret.Append("</BODY></HTML>");
        return ret.ToString();
    }

    public override string ToJson()
    {
        var ret = new StringBuilder();
        ret.Append(JsonStart("sendmessage"));
        ret.Append(messagesToJson() + "\n");
        ret.Append(JsonEnd());
        return ret.ToString();
    }

    private string messagesToJson()
    {
        // With one message and no messagecount, the keys read acceptreport, statuscode and so on.
        // With messagecount=1 they read acceptreport0, statuscode0.
        if (Messages.Count == 1)
        {
            var index = messageCountPresent ? "0" : "";
            return MessageToJson(Messages[0], index);
        }

        // Zero or several messages are each suffixed with their position and joined by a comma and
        // newline. Zero messages gives an empty string between the JSON start and end.
        var single = new List<string>();
        for (var i = 0; i < Messages.Count; i++)
        {
            var message = Messages[i];
            var to = MessageToJson(message, i.ToString());
            single.Add(to);
        }

        return string.Join(",\n", single);
    }

    private static string MessageToJson(OzHttpSendMessage msg, string index)
    {
        var row01 = "\t\t\t\"acceptreport" + index + "\": {\n";

        // Every row is indented by one extra tab. Messagedata, the last row before the closing
        // brace, is the only one passed false as the final argument.
        var row02 = "\t" + JsonKeyValue("statuscode" + index, msg.StatusCode, true);

        var row03 = "\t" + JsonKeyValue("statusmessage" + index, msg.StatusMessage, true);

        var row04 = "\t" + JsonKeyValue("messageid" + index, msg.MessageID, true);

        var row05 = "";
        // row05 is written only if it contains not null data
        if (!string.IsNullOrEmpty(msg.Originator))
        {
            row05 = "\t" + JsonKeyValue("originator" + index, msg.Originator, true);
        }

        var row06 = "\t" + JsonKeyValue("recipient" + index, msg.Recipient, true);

        var row07 = "\t" + JsonKeyValue("messagetype" + index, msg.MessageType, true);

        var row08 = "\t" + JsonKeyValue("messagedata" + index, msg.MessageData, false);

        var row09 = "\t\t\t}";

        return row01 + row02 + row03 + row04 + row05 + row06 + row07 + row08 + row09;
    }

    public override string ToXml(bool includeDTDDeclaration)
    {
        // The DTD declaration is written only when the caller asks for it, but the response DTD
        // location is always supplied.
        var xmlStart = XMLStart("sendmessage", includeDTDDeclaration, DTDUrlResponse("sendmessage_response.xml"));
        var sb = new StringBuilder();

        sb.AppendLine(xmlStart);
        // Follows the same index rule as the JSON writer, so both formats name their elements
        // alike.
        if (Messages.Count == 1)
        {
            var index = messageCountPresent ? "0" : string.Empty;
            messageXml(sb, Messages[0], index);
        }
        else
        {
            var index = 0;
            foreach (var message in Messages)
            {
                messageXml(sb, message, index.ToString());
                index++;
            }
        }

        sb.Append(XMLEnd());
        return sb.ToString();
    }

    /// <summary>
    /// Writes one acceptreport block in which every child tag carries the same index suffix. The
    /// string values go through XmlStringEncode and the numeric status code is written as is.
    /// </summary>
    private static void messageXml(StringBuilder ret, OzHttpSendMessage item, string index)
    {
        ret.AppendLine("\t\t<acceptreport" + index + ">");
        ret.AppendLine($"\t\t\t<statuscode{index}>{item.StatusCode}</statuscode{index}>");
        ret.AppendLine("\t\t\t<statusmessage" + index + ">" + CyneTraStrings.XmlStringEncode(item.StatusMessage) + "</statusmessage" + index + ">");
        ret.AppendLine("\t\t\t<messageid" + index + ">" + CyneTraStrings.XmlStringEncode(item.MessageID) + "</messageid" + index + ">");
        if (!string.IsNullOrEmpty(item.Originator)) // we have an elements that can be skipped, if we dont populate them
            // so we have to if it has any content and only write it in that case
        {
            ret.AppendLine("\t\t\t<originator" + index + ">" + CyneTraStrings.XmlStringEncode(item.Originator) + "</originator" + index + ">");
        }

        ret.AppendLine("\t\t\t<recipient" + index + ">" + CyneTraStrings.XmlStringEncode(item.Recipient) + "</recipient" + index + ">");
        ret.AppendLine("\t\t\t<messagetype" + index + ">" + CyneTraStrings.XmlStringEncode(item.MessageType) + "</messagetype" + index + ">");
        ret.AppendLine("\t\t\t<messagedata" + index + ">" + CyneTraStrings.XmlStringEncode(item.MessageData) + "</messagedata" + index + ">");
        ret.AppendLine("\t\t</acceptreport" + index + ">");
    }
}

/// <summary>
/// One message's result as returned to the client, filled by the send command from the request row
/// and its validation outcome.
/// </summary>
public class OzHttpSendMessage
{
    private string _messageType;

    /// <summary>
    /// The send command sets 0 when the message is accepted, 1 for an empty recipient and 2 for
    /// empty message data.
    /// </summary>
    [OzA_Api_Param("StatusCode", "Contains an integer value to indicate success or failure. If the value is 0, it means the message was accepted for delivery. If the value is greater then 0 it means there was an error, the message was not accepted for delivery.", "0", true, false)]
    public int StatusCode { get; set; }

    [OzA_Api_Param("StatusMessage", "Contains a textual representation of the status code. If the message was accepted the value will be 'Message accepted for delivery'. If the message was not accepted for delivery, you can find the error message in this field.", "Message accepted for delivery", true, false)]
    public string StatusMessage { get; set; }

    [OzA_Api_Param("MessageID", "Contains a message reference that can be used to track the message in the SMS gateway. This message reference is also used to identify delivered to network and delivered to handset reports or to query information about the message.", "ERFAV23D", true, false)]
    public string MessageID { get; set; }

    [OzA_Api_Param("Recipient", "Contains the recipient address.", "0620111111", true, false)]
    public string Recipient { get; set; }

    [OzA_Api_Param("Originator", "Contains the sender address.", "06202222222", false, false)]
    public string Originator { get; set; }

    [OzA_Api_Param("MessageData", "Contains the message text.", "Hello world", false, false)]
    public string MessageData { get; set; }

    [OzA_Api_Param("MessageType", "Contains the message type.", "SMS:TEXT", false, false)]
    public string MessageType
    {
        // An unset or empty type reads back as SMS:TEXT, so both output formats always carry a
        // type even when the request named none.
        get => string.IsNullOrEmpty(_messageType) ? "SMS:TEXT" : _messageType;
        set => _messageType = value;
    }
}
