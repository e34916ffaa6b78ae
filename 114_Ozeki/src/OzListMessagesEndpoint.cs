/*
 * Returns one page of messages drawn from a single folder or from all folders, treating the chosen
 * folders as one sequence in folder order. Query parameters are validated first, and any bad value
 * throws before a queue is read. QueryFoldersPage then walks the folders, adding each queue's size
 * to the total, while AppendFolderSlice consumes an offset and limit carried by reference from one
 * folder to the next.
 */
using Ozeki.HttpApiV2.Domain;
using Ozeki.HttpApiV2.Models;
using System.Collections.Specialized;

namespace Ozeki;

/// <summary>
/// Lists messages from one or more builtin Ozeki message folders using offset/limit paging.
/// </summary>
public sealed class OzListMessagesEndpoint : IOzHttpApiV2Endpoint
{
    public const int DefaultLimit = 100;
    /// <summary>
    /// A requested limit is accepted only in the range 1 to 1000; when the parameter is absent,
    /// DefaultLimit applies.
    /// </summary>
    public const int MaxLimit = 1000;
    public const int DefaultOffset = 0;

    /// <summary>
    /// Queries the specified folders (or all of them) to return a paged list of messages using limit-offset pagination.
    /// </summary>
    public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
    {
        ArgumentNullException.ThrowIfNull(context);

        OzC user = context.User ?? throw OzHttpApiV2Exception.Unauthorized("User context is not available.");
        OzListMessagesQuery listMessageQuery = ParseQueryParameters(context.RawRequest.Context.Request.QueryString);
        IReadOnlyList<OzMessageFolder> targetFolders = ResolveTargetFolders(listMessageQuery.Folder);
        (List<OzMessageResponse> items, int totalCount) = QueryFoldersPage(user, targetFolders, listMessageQuery.Offset, listMessageQuery.Limit, listMessageQuery.View);

        // Echoes the requested limit, not the number of items returned, so a final page can hold
        // fewer items than Limit.
        OzPaginationMetadata pagination = new(Limit: listMessageQuery.Limit, Offset: listMessageQuery.Offset, Total: totalCount);
        OzListMessagesResponse payload = new(items, pagination);

        return new OzHttpApiV2EndpointResult(
            StatusCode: 200,
            JsonBody: OzHttpApiV2Json.Serialize(payload)
        );
    }

    private static OzListMessagesQuery ParseQueryParameters(NameValueCollection? queryString)
    {
        OzMessageFolder? folder = ParseOptionalFolder(queryString?["folder"]);
        int limit = ParseLimit(queryString?["limit"]);
        int offset = ParseOffset(queryString?["offset"]);
        OzMessageView view = ParseOptionalView(queryString?["view"]);

        return new OzListMessagesQuery(folder, limit, offset, view);
    }

    private static OzMessageView ParseOptionalView(string? rawView)
    {
        if (String.IsNullOrWhiteSpace(rawView))
            return OzMessageView.Basic;

        if (!OzMessageViewExtensions.TryParseView(rawView, out OzMessageView view))
            throw OzHttpApiV2Exception.ValidationError(
                $"Invalid view '{rawView}'.", "Parameter 'view' must be one of: 'basic', 'status_only', 'full'.");

        // The parsed view goes through ResolveEffectiveView, so the view used for mapping can
        // differ from the one named in the query.
        return view.ResolveEffectiveView();
    }

    private static OzMessageFolder? ParseOptionalFolder(string? rawFolder)
    {
        if (String.IsNullOrWhiteSpace(rawFolder))
            return null;
        if (!OzMessageFolderExtensions.TryParseFolder(rawFolder, out OzMessageFolder folder))
            throw OzHttpApiV2Exception.ValidationError(
                $"Invalid folder filter '{rawFolder}'.",
                "Parameter 'folder' must be one of: 'inbox', 'outbox', 'postponed', 'sent', 'notsent', 'deleted'.");

        return folder;
    }

    private static int ParseLimit(string? rawLimit)
    {
        if (String.IsNullOrWhiteSpace(rawLimit))
            return DefaultLimit;

        // TryParse fails on non-numeric text and on values too large for an int; "0", "1001" and
        // "abc" are all rejected.
        if (!Int32.TryParse(rawLimit, out int limit) || limit < 1 || limit > MaxLimit)
            throw OzHttpApiV2Exception.ValidationError(
                $"Parameter 'limit' value '{rawLimit}' is invalid.",
                "Parameter 'limit' must be an integer between 1 and 1000.");

        return limit;
    }

    private static int ParseOffset(string? rawOffset)
    {
        if (String.IsNullOrWhiteSpace(rawOffset))
            return 0;

        // Zero is valid; an offset past the end of all folders is not an error and simply returns
        // an empty page.
        if (!Int32.TryParse(rawOffset, out int offset) || offset < 0)
            throw OzHttpApiV2Exception.ValidationError(
                $"Parameter 'offset' value '{rawOffset}' is invalid.",
                "Parameter 'offset' must be a non-negative integer.");
        return offset;
    }

    private static IReadOnlyList<OzMessageFolder> ResolveTargetFolders(OzMessageFolder? folderFilter)
    {
        if (folderFilter is OzMessageFolder singleFolder)
            return [singleFolder];
        // Without a filter every folder in AllFolders is scanned, and that list's order decides
        // which folder's messages come first.
        return OzMessageFolderExtensions.AllFolders;
    }

    private static (List<OzMessageResponse> results, int totalCount) QueryFoldersPage(
        OzC user,
        IReadOnlyList<OzMessageFolder> folders,
        int offset,
        int limit,
        OzMessageView view)
    {
        List<OzMessageResponse> results = [];
        //Total message number in message sets
        int totalMatchCount = 0;
        // These two counters are shared by reference across all folder slices, so whatever one
        // folder leaves of the offset and limit carries into the next.
        int remainingOffset = offset;
        int remainingLimit = limit;

        foreach (OzMessageFolder folder in folders)
        {
            OzQueue? queue = folder.GetQueue(user);
            // A folder without a queue counts as zero messages instead of failing the request.
            int queueCount = queue?.Count ?? 0;
            // Added before the slice is taken, so the total covers every targeted folder even
            // after the page is already full.
            totalMatchCount += queueCount;
            AppendFolderSlice(
                user,
                queue,
                folder,
                queueCount,
                view,
                ref remainingOffset,
                ref remainingLimit,
                results);
        }
        return (results, totalMatchCount);
    }

    private static void AppendFolderSlice(
        OzC user,
        OzQueue? queue,
        OzMessageFolder folder,
        int queueCount,
        OzMessageView view,
        ref int remainingOffset,
        ref int remainingLimit,
        List<OzMessageResponse> results)
    {
        // Once the limit is used up, later folders are skipped here but have already been counted
        // toward the total.
        if (queue is null || queueCount == 0 || remainingLimit <= 0)
            return;
        // Folders of 30 and 50 messages with offset 40 and limit 20: the first folder is skipped
        // entirely, leaving offset 10. In the second folder take is min(20, 50 − 10) = 20, so
        // Limit(10, 20) is queried.
        if (remainingOffset >= queueCount)
        {
            remainingOffset -= queueCount;
            return;
        }

        int take = Math.Min(remainingLimit, queueCount - remainingOffset);

        List<OzMessageDeliveryTask> tasks = queue.Select().Limit(remainingOffset, take).Query();
        // After the first folder that contributes items, later folders are read from their start.
        remainingOffset = 0;
        // Subtracts the count the query actually returned, so if a queue yields fewer rows than
        // take, the next folder can fill the gap.
        remainingLimit -= tasks.Count;

        foreach (OzMessageDeliveryTask task in tasks)
            results.Add(OzHttpApiV2MessageMapper.ToMessageResponse(task, folder, view, user));
    }

    /// <summary>
    /// Carries the parsed and validated query parameters from ParseQueryParameters into Execute.
    /// </summary>
    private readonly record struct OzListMessagesQuery(
        OzMessageFolder? Folder,
        int Limit,      // How many messages should we return
        int Offset,     // Where should we start
        OzMessageView View);
}
