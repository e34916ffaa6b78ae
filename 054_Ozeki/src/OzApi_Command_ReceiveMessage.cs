/*
 * Serves HTTP polling for stored messages. It picks one of the user's queues from the folder
 * parameter, copies up to limit messages from that queue into the result, and then deletes or
 * marks those same messages if asked. Execute calls getFolder first and afterDownload last. Both
 * work on the same list from one query and use the same limit, so only the messages that were
 * returned are deleted or marked. The parameters arrive as strings and are parsed here.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki;

[OzA_NiceTypeName("ReceiveMessage")]
[OzA_Description("This command can be used to receive an SMS message via the SMS Gateway using HTTP polling. HTTP polling means that you download SMS messages from the inbox folder of the gateway like you would download a webpage. In this section you can get information about how you can use the ReceiveMessage method, what are the parameters, and you will be presented with an example HTTP request to download incoming messages.")]
[OzA_Api_CommandResponseType(typeof(OzApi_CommandResult_ReceiveMessage))]
public class OzApi_Command_ReceiveMessage : OzApi_Command
{
    public override string Name => "receivemessage";

    [OzA_Api_Param("action", "Specifies the HTTP API command", "action=receivemessage", true, false)]
    public string action { get; set; }

    [OzA_Api_Param("username", "Specifies the username. The username and password parameters are used to authenticate the user. Once the user is authenticated messages will be downloaded from his inbox. The value must be urlencoced.", "username=admin", true, false)]
    public string username { get; set; }

    [OzA_Api_Param("password", "Specifies the password. The username and password parameters are used to authenticate the user. Once the user is authenticated messages will be downloaded from his inbox. The value must be urlencoced.", "password=abc123", true, false)]
    public string password { get; set; }

    [OzA_Api_Param("folder", "Specifies the name of the folder. By default messages will be downloaded from the inbox folder. You can use the receivemessage method to download messages from other folders as well.", "folder=inbox", false, false)]
    public string folder { get; set; }

    [OzA_Api_Param("limit", "Specifies the maximum number of messages to be downloded from the server within the request. You can download the remaining messages with subsequent requests.", "limit=10", false, false)]
    public string limit { get; set; }

    [OzA_Api_Param("afterdownload", "Specifies the way messages should be handled after a successful download. Messages can be deleted from the SMS gateway, they can be marked as downloaded and they can be left untouched. If they are left untouched, the next time you initiate a download request they will be downloaded again.", "afterdownload=delete", false, false)]
    public string afterdownload { get; set; }

    [OzA_Api_Param("responseformat", "You can specify the format of the user's incoming messages.", "responseformat=html", false, false)]
    public string responseformat { get; set; }

    public override OzApi_CommandResult Execute(OzApi_Context context)
    {
        var query = getFolder(context.User, out var queue);
        // A missing or non-numeric limit falls back to 1000. With limit=2 and five messages
        // queued, the first two are returned. A zero or negative limit returns none and changes
        // nothing afterwards.
        if (!int.TryParse(limit, out var maxResults))
        {
            maxResults = 1000;
        }

        var ret = new OzApi_CommandResult_ReceiveMessage();
        for (var i = 0; i < maxResults && i < query.Count; i++)
        {
            ret.AddMessage(query[i].Message);
        }

        // Runs only after the result is filled, so every message is copied into the response
        // before any is removed from the queue.
        afterDownload(query, queue, maxResults);

        return ret;
    }

    /// <summary>
    /// Returns both the query result and the queue it came from, because afterDownload needs that
    /// queue to remove messages.
    /// </summary>
    private List<OzMessageDeliveryTask> getFolder(OzC user, out OzQueue queue)
    {
        // A null folder counts as empty, and names match case-insensitively. Any unlisted name,
        // inbox or empty included, falls through to the incoming queue.
        var folderName = (folder ?? string.Empty).ToLowerInvariant();

        switch (folderName)
        {
            case "outbox":
                queue = user.Msg.Qm.GetQueueByType(OzQType.Out);
                return queue.Select().Query();
            case "sent":
                queue = user.Msg.Qm.GetQueueByType(OzQType.Out_Submit_Accepted);
                return queue.Select().Query();
            case "notsent":
                queue = user.Msg.Qm.GetQueueByType(OzQType.Out_Submit_Rejected);
                return queue.Select().Query();
            case "delete":
                queue = user.Msg.Qm.GetQueueByType(OzQType.Deleted);
                return queue.Select().Query();
        }

        queue = user.Msg.Qm.In;
        return queue.Select().Query();
    }

    private void afterDownload(List<OzMessageDeliveryTask> query, OzQueue queue, int limit)
    {
        // A failed or empty query leaves nothing to delete or mark.
        if (query == null || query.Count == 0)
        {
            return;
        }

        // The mode matches case-insensitively. Any value other than delete or mark, none included,
        // leaves the messages in place, so the next poll returns them again.
        var mode = afterdownload ?? string.Empty;
        mode = mode.ToLowerInvariant();
        switch (mode)
        {
            case "delete":
                // Walks the same prefix of the list that Execute returned, bounded by the same
                // limit.
                for (var i = 0; i < limit && i < query.Count; i++)
                {
                    queue.Remove(query[i]);
                }

                break;
            case "mark":
                for (var i = 0; i < limit && i < query.Count; i++)
                {
                    // Mark keeps the message in its queue and only calls Highlight on it.
                    query[i].Message.Highlight();
                }

                break;
        }
    }

    /// <summary>
    /// Sample polling request: two messages from the inbox, deleted after download.
    /// </summary>
    public override string GetExampleRequestHeader()
    {
        return "https://127.0.0.1:9508/api?command=ReceiveMessage&Username=HTTP_User_1&Password=qwe123&Folder=inbox&Limit=2&AfterDownload=delete";
    }
}
