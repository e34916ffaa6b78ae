/*
 * Turns an HTTP send request into outgoing delivery tasks and a result for each message. The
 * factory passes each request parameter to SetParameter. That strips a trailing number from the
 * name and stores the value in the matching Dictionary property under that number: recipient3
 * lands at key 3, and a plain recipient at key 0. Execute then calls GetMessages to regroup those
 * per-parameter dictionaries into one row per message index. It checks each row, builds a message
 * and task for every valid row, applies an optional send time, and passes all tasks to the user's
 * outgoing messages in one call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Ozeki.Common;

namespace Ozeki;

[OzA_NiceTypeName("SendMessage")]
[OzA_Description("This method can be used to send an SMS message via the SMS Gateway. The method can be used to send text SMS messages or other message types, such as binary SMS messages, operator logos, ringtones, WAP PUSH, etc... A complete list of available message types can be found in the <a href=\"https://www.gateway.example/index.php?owpn=223\" target=\"_blank\">Mobile Message Type Specification.</a> When you use this method, you must specify the recipient phone number, the message type and the message data. ")]
[OzA_Api_CommandResponseType(typeof(OzApi_CommandResult_SendMessage))]
public class OzApi_Command_SendMessage : OzApi_Command
{
    public const string actionParamName = "action";
    /// <summary>
    /// A request may name the command under this key instead of action.
    /// </summary>
    public const string actionParamNameSubstitue = "command";
    public const string usernameParanName = "username";
    public const string passwordParamName = "password";
    /// <summary>
    /// Checked in the raw request list to decide whether the result writes indexed names.
    /// </summary>
    public const string messagecountParamName = "messagecount";

    public override OzApi_CommandResult Execute(OzApi_Context context)
    {
        // Each row maps every dictionary-typed parameter name to its value for one message index,
        // or to an empty string when not given.
        var rows = GetMessages();

        var ret = new OzApi_CommandResult_SendMessage();
        // Only an HTTP request context can set the flag. The flag records only that the key
        // exists, not its value.
        if (context is OzApi_Context_HttpRequest contextHttp && contextHttp.Request.RequestParamList.ContainsKey(messagecountParamName))
        {
            ret.messageCountPresent = true;
        }

        var tasks = new List<OzMessageDeliveryTask>();

        foreach (var item in rows)
        {
            var ozMessage = new OzMessage();
            // These lookups never miss a key, because GetMessages gives every row all parameter
            // names.
            var recipient = item["recipient"].ToString();
            var originator = item["originator"].ToString();
            var msgData = item["messagedata"].ToString();
            var msgType = item["messagetype"].ToString();
            var status = 0;
            var statusMessage = "Message accepted for delivery";
            // The recipient is checked before the data, so a row missing both reports status 1. A
            // rejected row creates no task, but it still gets a result carrying the ID of its
            // unused message.
            if (string.IsNullOrEmpty(recipient))
            {
                statusMessage = "Invalid recipient address";
                status = 1;
            }
            else if (string.IsNullOrEmpty(msgData))
            {
                statusMessage = "Invalid message data";
                status = 2;
            }
            else
            {
                ozMessage.ToAddress = recipient;
                ozMessage.FromAddress = originator ?? string.Empty;
                ozMessage.Text = msgData;
                // Gives the type under the fixed tag name Type; the type may be an empty string
                // when the request named none.
                ozMessage.Tags.AddTag("Type", msgType);

                // Every other non-empty value in the row, such as serviceprovider or reporturl,
                // also becomes a tag under its parameter name.
                copyContextParamtersIntoTags(ozMessage, item);

                //HttpAPI messages never go to OutDelayed, they always go to the normal Out
                var task = new OzMessageDeliveryTask(ozMessage);
                // The task takes the message's ID, so the MessageID returned to the client also
                // names the task.
                task.ID = ozMessage.ID;

                scheduleTask(task, context, item["sendondate"].ToString());

                tasks.Add(task);
            }

            var respItem = new OzHttpSendMessage
            {
                MessageID = ozMessage.ID,
                Recipient = recipient,
                Originator = originator,
                MessageData = msgData,
                MessageType = msgType,
                StatusCode = status,
                StatusMessage = statusMessage
            };
            ret.Messages.Add(respItem);
        }

        // Runs once after the loop with all valid tasks. When every row was rejected, the array is
        // empty.
        context.User.Msg.Out(tasks.ToArray());

        return ret;
    }

    /// <summary>
    /// Regroups the per-parameter dictionaries, each keyed by message index, into one dictionary
    /// per message keyed by parameter name.
    /// </summary>
    private List<IDictionary> GetMessages()
    {
        try
        {
            // Only dictionary-typed API parameters are collected. Action, username, password and
            // messagecount are left out because their properties are strings or an int.
            var properties = GetType().GetProperties()
                .Where(x => x.GetCustomAttribute<OzA_Api_Param>() != null && x.PropertyType.IsGenericType && x.PropertyType.GetGenericTypeDefinition() == typeof(Dictionary<,>));

            // Names and dictionaries come from the same filtered sequence, so the nth name belongs
            // to the nth dictionary.
            var props = properties.Select(x => x.GetCustomAttribute<OzA_Api_Param>().Name);

            var dicts = properties.Select(x => (IDictionary)x.GetValue(this));

            var ret = new List<IDictionary>();

            // Without messagecount, one row is built from key 0, where unindexed values were
            // stored. With messagecount=2, rows are built from keys 0 and 1.
            var cnt = messagecount == 0 ? 1 : messagecount;
            for (var i = 0; i < cnt; i++)
            {
                // Every name starts as an empty string, so an unsupplied parameter reads as empty
                // and not as a missing key.
                var dict = props.ToDictionary(x => x.ToString(), y => string.Empty);

                var index = -1;
                foreach (var item in dicts)
                {
                    index++;
                    // A null dictionary means the parameter was never given. A missing index
                    // leaves that row's value empty.
                    if (item == null || item.Contains(i) == false)
                    {
                        continue;
                    }

                    // Takes the key at the same position as the source dictionary, following the
                    // order in which the row was built from the names.
                    var prop = dict.ElementAt(index);
                    dict[prop.Key] = item[i].ToString();
                }

                ret.Add(dict);
            }

            return ret;
        }
        catch
        {
            // Any failure while reading the properties returns null in place of rows.
            return null;
        }
    }

    public override string Name => "sendmessage";

    [OzA_Api_Param("messagecount", "It specifies the exact number of messages you would like to send. If set, indexing is needed for the 'recipient', 'messagetype' and 'messagedata' parameters.", "messagecount=2", false, false)]
    public int messagecount { get; set; }

    [OzA_Api_Param("action", "Specifies the HTTP API command", "action=sendmessage", true, false)]
    public string action { get; set; }

    [OzA_Api_Param("username", "Specifies the username. The username and password parameters are used to authenticate the user. When you send an message it will be sent in the name of the authenticated user. The value must be urlencoced.", "username=admin", true, false)]
    public string username { get; set; }

    [OzA_Api_Param("password", "Specifies the password. The username and password parameters are used to authenticate the user. When you send an message it will be sent in the name of the authenticated user. The value must be urlencoced.", "password=abc123", true, false)]
    public string password { get; set; }

    [OzA_Api_Param("originator", "Specifies the sender address. This information will be displayed on the mobile phone, that receives the message. This is the sender address. This can be a telephone number, a short code or an alphanumeric sender address. The telephone number must can be formatted in local number format (e.g. 06201234567) or in international number format (e.g. +36201234567). If you use an alphanumeric sender address (e.g. ozeki), the characters must be encoded in UTF8 and the value must be urlencoded.", "originator=%2B36201112222", false, false)]
    public Dictionary<int, string> originator { get; set; }

    [OzA_Api_Param("recipient", "Specifies the recipient phone number. The message will be sent to this telephone number. The telephone number can be specified in local number format (e.g. 06201234567), or in international number format (e.g. +36201234567). More then one recipient addresses can be separated by a colon (e.g.: 36201234567,36202222222) The value must be urlencoded.", "recipient=%2B36201234567", true, false)]
    public Dictionary<int, string> recipient { get; set; }

    [OzA_Api_Param("messagetype", "Specifies the message type. The type of the SMS message data based on the Mobile Message Type Specification. For text messages the message data will be plain text, for other message types it will be an XML document.", "messagetype=SMS:TEXT", false, false)]
    public Dictionary<int, string> messagetype { get; set; }

    [OzA_Api_Param("messagedata", "Specifies the text or the data of the SMS message. The value must be encoded in UTF-8 and must be urlencoded.", "messagedata=Hello+World", true, false)]
    public Dictionary<int, string> messagedata { get; set; }

    [OzA_Api_Param("_charset_", "Specifies the charset of the encoded data (if not specified UTF-8 will be assumed). Newer browsers should set the value of _charset_ automatically. If your browser doesn't support this feature you can set is manually to:", "_charset_=iso-8859-2", false, false)]
    public Dictionary<int, string> _charset_ { get; set; }

    [OzA_Api_Param("serviceprovider", "Specifies the name of the GSM Modem or IP SMS service provider connection to use to send the message. More information about service provider connection selection is available in the HTTP SMS API - SMS routing guide. The value must match the string specified on the configuration form of the service provider connection.", "serviceprovider=Galrotro", false, false)]
    public Dictionary<int, string> serviceprovider { get; set; }

    [OzA_Api_Param("sendondate", "Specifies the date and time, when the message should be sent. The value must use the following date format: YYYY-MM-DD hh:mm:ss. The value must be url encoded.", "sendondate=2009-12-12%2010:00:00", false, false)]
    public Dictionary<int, string> sendondate { get; set; }

    [OzA_Api_Param("responseformat", "After the gateway submits the SMS message, the gateway will return a web page indicating that the message was submitted successfully. The content of the webpage is formatted according to the responseformat parameter. You can have html text response to make it easy for humans to read it or you can have xml format to make it easy for software to process the response.", "responseformat=xml", false, false)]
    public Dictionary<int, string> responseformat { get; set; }

    [OzA_Api_Param("continueurl", "After the gateway submits the SMS message, the gateway will return a web page indicating that the message was submitted successfully. The content of the webpage is formatted according to the responseformat parameter. If the responseformat parameter is set to html, the webpage can contain a Continue link. If you specify the URL in this parameter the continue link will be displayed and it will point to the specified URL. The value of the URL must be urlencoded. The URL you specify can contain keywords that will be replaced to state information corresponding to the submitted message. More information about possible keywords can be found in the Submit URL keywords guide.", "continueurl=http%3A%2F%2Fwww.gateway.<br>example%2Findex.php%3Fowpn%3D159<br><br> Note: the example contains an urlencoded URL.", false, false)]
    public Dictionary<int, string> continueurl { get; set; }

    [OzA_Api_Param("redirecturl", "After the gateway submits the SMS message, by default the gateway will return a web page indicating that the message was submitted successfully. Optionally you can ask the gateway to automatically redirect the browser to an URL you specify. If you specify an URL in the redirect parameter, the HTTP response returned by the SMS gateway will contain a redirect URL in the HTTP header. This will instruct the webbrowser to follow the link you have specified. The value of the URL must be urlencoded. The URL you specify can contain keywords that will be replaced to state information corresponding to the submitted message. More information about possible keywords can be found in the Submit URL keywords guide.", "redirecturl=http%3A%2F%2Fwww.gateway.<br>example%2Findex.php%3Fowpn%3D159<br><br> Note: the example contains an urlencoded URL.", false, false)]
    public Dictionary<int, string> redirecturl { get; set; }

    [OzA_Api_Param("reporturl", "You can setup a webpage to process information about delivered to network and delivered to handset events. If you specify an URL in the reporturl parameter, your webpage will be called when these events happen. The value of the URL you specify in the reporturl parameter must be urlencoded. The URL you specify can contain keywords that will be replaced to state information corresponding to the submitted message. More information about possible keywords can be found in the Submit URL keywords guide.", "reporturl=http%3A%2F%2Fwww.gateway.<br>example%2Fproc.php%3Freporttype%3D%24reporttype<br>%26messageid%3D%24messageid<br><br> Note: this is the urlencoded version of the following URL. Before this URL is called by the SMS gateway, the $reporttype and $messageid parameters will be replaced to the appropriate values:<br><br> http://www.gateway.example/proc.php?reporttype=$reporttype&messageid=$messageid <br>will be called as:<br> http://www.gateway.example/proc.php?reporttype=deliveredtonetwork&messageid=ERFAV23D", false, false)]
    public Dictionary<int, string> reporturl { get; set; }

    [OzA_Api_Param("maxresponse", "This number specifies the maximum of messages about which you will receive a feedback. If you exceed this number, your messages will be sent out but you won't receive feedback about them. By default, this parameter is set to 500 messages.", "maxresponse=1000", false, false)]
    public Dictionary<int, string> maxresponse { get; set; }

    public override bool SetParameter(string paramName, string value)
    {
        // The factory passes the full indexed name, for example recipient2, and gets false when
        // the value cannot be stored.
        return SetProperties(paramName, value);
    }

    /// <summary>
    /// With no send date the message keeps its default timing. An unparseable date is logged and
    /// the message is still sent, just unscheduled.
    /// </summary>
    private static void scheduleTask(OzMessageDeliveryTask task, OzApi_Context context, string sendondate)
    {
        if (string.IsNullOrEmpty(sendondate))
        {
            return;
        }

        // Parsing uses DateTime.TryParse, so the formats accepted follow the current culture.
        if (!DateTime.TryParse(sendondate, out var timetosend))
        {
            OzLogger.Log(context.User.LogSource, LogLevel.Error, "Could not parse date '" + sendondate + "', please try a different format. For exampe try YYYY-MM-DD HH:mm:ss.");
            return;
        }

        task.Message.TimeToSend = timetosend;
        // The message stays valid for seven days after its scheduled send time.
        task.Message.ValidUntil = timetosend.AddDays(7);
    }

    private bool SetProperties(string paramName, string value)
    {
        try
        {
            // Splits off trailing digits: recipient12 gives ending 12 and name recipient, and
            // _charset_ gives an empty ending.
            var ending = Regex.Match(paramName, @"\d+$").Value;
            var endingLength = ending.Length;
            var name = paramName.Remove(paramName.Length - endingLength, endingLength).ToLower();

            var props = GetType().GetProperties();
            // Names are compared in lower case, so RECIPIENT1 and recipient1 reach the same
            // property. An unknown name returns false.
            var prop = props.FirstOrDefault(item => item.Name.ToLower() == name);
            if (prop is null)
            {
                return false;
            }

            // Leading and trailing spaces are removed before conversion. A null value throws here
            // and ends up returning false.
            var trimmedValue = value.Trim();

            var propType = prop.PropertyType;
            if (propType.IsGenericType && propType.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var dictKeyT = propType.GetGenericArguments()[0];
                var dictValueT = propType.GetGenericArguments()[1];

                // An unindexed value is stored at index 0, which is the row GetMessages reads when
                // messagecount is absent.
                if (string.IsNullOrEmpty(ending))
                {
                    ending = "0";
                }

                // The ending is converted to the int key, so recipient01 and recipient1 both map
                // to key 1.
                var newKey = Convert.ChangeType(ending, dictKeyT);
                var newValue = Convert.ChangeType(trimmedValue, dictValueT);

                // The first value for a parameter creates its dictionary. Until then the property
                // is null, and GetMessages skips it.
                var dict = (IDictionary)prop.GetValue(this);
                if (dict is null)
                {
                    dict = (IDictionary)Activator.CreateInstance(propType);
                    dict.Add(newKey, newValue);
                    prop.SetValue(this, dict);
                    return true;
                }

                // Later values are added by reflection. A repeated index makes Add throw, which
                // returns false.
                var addToDictMethod = propType.GetMethod("Add");
                addToDictMethod.Invoke(dict, new[] { newKey, newValue });
                return true;
            }

            // Non-dictionary properties take the converted value directly, so messagecount=2
            // stores the int 2 and a non-numeric count returns false. Trailing digits are dropped
            // here too, so messagecount5 still sets messagecount.
            prop.SetValue(this, Convert.ChangeType(trimmedValue, propType));
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Every row value is a string, and empty ones are skipped, so unsupplied parameters add no
    /// tag.
    /// </summary>
    private static void copyContextParamtersIntoTags(OzMessage message, IDictionary dict)
    {
        foreach (DictionaryEntry item in dict)
        {
            var value = item.Value.ToString();
            if (string.IsNullOrEmpty(value))
                continue;

            var key = item.Key.ToString();
            message.Tags.AddTag(key, value);
        }
    }

    public override string GetExampleRequestHeader()
    {
        // Sample single-message request using plain names without indexes.
        return "https://127.0.0.1:9508/api?command=SendMessage&Username=HTTP_User_1&Password=qwe123&Recipient=06201234567&MessageType=SMS:TEXT&MessageData=Hello+World";
    }
}
