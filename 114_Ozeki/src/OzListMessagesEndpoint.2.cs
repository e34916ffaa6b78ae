/*
 * Lists a user's messages as one JSON page, from one folder or from all of them, and answers with
 * status 200. Execute requires a user on the context and parses folder, limit, offset and view
 * from the query string. It then picks the folders and walks them in order, treating their queues
 * as one joined sequence so that the offset and limit run across folder boundaries. The total in
 * the pagination metadata counts every message in every chosen folder, not just the returned
 * slice. A bad parameter throws a validation error before any queue is read.
 */
using Ozeki.HttpApiV2.Domain;
using Ozeki.HttpApiV2.Models;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Ozeki;

public sealed class OzListMessagesEndpoint : IOzHttpApiV2Endpoint
{
    /// <summary>
    /// DefaultLimit is used when no limit is given, and a given limit must fall between 1 and
    /// MaxLimit inclusive.
    /// </summary>
    public const int DefaultLimit = 100;
    public const int MaxLimit = 1000;
    public const int DefaultOffset = 0;

    public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // A missing user is reported as unauthorized, and this check runs before the query string
        // is parsed.
        var sessionUser = context.User
                          ?? throw OzHttpApiV2Exception.Unauthorized("User context is not available.");

        var query = ParseQueryParameters(context.RawRequest.Context.Request.QueryString);
        var folders = ResolveTargetFolders(query.Folder);
        var (pagedMessages, totalCount) = QueryFoldersPage(
            sessionUser,
            folders,
            query.Offset,
            query.Limit,
            query.View);
        // The metadata echoes the requested limit and offset, not the number of items actually
        // returned.
        var pagination = new OzPaginationMetadata(query.Limit, query.Offset, totalCount);
        var response = new OzListMessagesResponse(pagedMessages, pagination);

        return new OzHttpApiV2EndpointResult(200, OzHttpApiV2Json.Serialize(response));
    }

    /// <summary>
    /// Folder is null when no folder filter was given, which later means all folders.
    /// </summary>
    private readonly record struct OzListMessagesQuery(
        OzMessageFolder? Folder,
        int Limit,
        int Offset,
        OzMessageView View);

    private static OzListMessagesQuery ParseQueryParameters(NameValueCollection? queryString)
    {
        // Each parameter is parsed in turn and the first invalid one throws, while a null query
        // string yields all defaults.
        var folder = ParseOptionalFolder(queryString?["folder"]);
        var limit = ParseLimit(queryString?["limit"]);
        var offset = ParseOffset(queryString?["offset"]);
        var view = ParseOptionalView(queryString?["view"]);

        return new OzListMessagesQuery(folder, limit, offset, view);
    }

    private static OzMessageView ParseOptionalView(string? rawView)
    {
        if (string.IsNullOrWhiteSpace(rawView))
        {
            return OzMessageView.Basic;
        }

        if (!OzMessageViewExtensions.TryParseView(rawView, out var parsedView))
        {
            throw OzHttpApiV2Exception.ValidationError(
                $"Invalid view '{rawView}'.",
                "Parameter 'view' must be one of: 'basic', 'status_only', 'full'.");
        }

        // The returned view is whatever ResolveEffectiveView maps the parsed value to.
        return parsedView.ResolveEffectiveView();
    }

    private static OzMessageFolder? ParseOptionalFolder(string? rawFolder)
    {
        if (string.IsNullOrWhiteSpace(rawFolder))
        {
            return null;
        }

        if (!OzMessageFolderExtensions.TryParseFolder(rawFolder, out var folder))
        {
            throw OzHttpApiV2Exception.ValidationError(
                $"Invalid folder filter '{rawFolder}'.",
                "Parameter 'folder' must be one of: 'inbox', 'outbox', 'postponed', 'sent', 'notsent', 'deleted'.");
        }

        return folder;
    }

    private static int ParseLimit(string? rawLimit)
    {
        if (string.IsNullOrWhiteSpace(rawLimit))
        {
            return DefaultLimit;
        }

        // Non-numeric text, out-of-range integers and values outside 1 to MaxLimit are rejected,
        // so '0' and '1001' both throw while '1000' passes.
        if (!int.TryParse(rawLimit, out var limit) || limit < 1 || limit > MaxLimit)
        {
            throw OzHttpApiV2Exception.ValidationError(
                $"Parameter 'limit' value '{rawLimit}' is invalid.",
                $"Parameter 'limit' must be an integer between 1 and {MaxLimit}.");
        }

        return limit;
    }

    private static int ParseOffset(string? rawOffset)
    {
        if (string.IsNullOrWhiteSpace(rawOffset))
        {
            return DefaultOffset;
        }

        // Offset has no upper bound, and an offset past the total simply yields an empty page.
        if (!int.TryParse(rawOffset, out var offset) || offset < 0)
        {
            throw OzHttpApiV2Exception.ValidationError(
                $"Parameter 'offset' value '{rawOffset}' is invalid.",
                "Parameter 'offset' must be a non-negative integer.");
        }

        return offset;
    }

    private static IReadOnlyList<OzMessageFolder> ResolveTargetFolders(OzMessageFolder? folderFilter)
    {
        return folderFilter.HasValue ? [folderFilter.Value] : OzMessageFolderExtensions.AllFolders;
    }

    private static (List<OzMessageResponse> Messages, int TotalCount) QueryFoldersPage(
        OzC user,
        IReadOnlyList<OzMessageFolder> folders,
        int offset,
        int limit,
        OzMessageView view)
    {
        var results = new List<OzMessageResponse>();
        var totalCount = 0;
        // Offset and limit are used up as folders are visited, so a skip can carry from one folder
        // into the next.
        var remainingOffset = offset;
        var remainingLimit = limit;

        foreach (var folder in folders)
        {
            var queue = folder.GetQueue(user);
            // A null queue counts as an empty folder.
            var queueCount = queue?.Count ?? 0;
            // Every folder adds to the total even after the page is full.
            totalCount += queueCount;

            AppendFolderSlice(queue, folder, queueCount, view, ref remainingOffset, ref remainingLimit, results);
        }

        return (results, totalCount);
    }

    private static void AppendFolderSlice(
        OzQueue? queue,
        OzMessageFolder folder,
        int queueCount,
        OzMessageView view,
        ref int remainingOffset,
        ref int remainingLimit,
        List<OzMessageResponse> results)
    {
        if (queue == null || queueCount == 0 || remainingLimit <= 0)
        {
            return;
        }

        // A folder that lies wholly inside the skipped range is passed over, and its size is taken
        // off the offset. For example, with folder sizes 3 and 5, offset 4 and limit 3, the first
        // folder leaves an offset of 1, and the second fetches min(3, 5-1) = 3 items starting at
        // index 1.
        if (remainingOffset >= queueCount)
        {
            remainingOffset -= queueCount;
            return;
        }

        var fetchLimit = Math.Min(remainingLimit, queueCount - remainingOffset);
        var tasks = queue.Select().Limit(remainingOffset, fetchLimit).Query();
        // Once a folder has been read from, later folders are read from their start.
        remainingOffset = 0;
        // The limit shrinks by the count actually returned, so if the query yields fewer than
        // fetchLimit, later folders fill the rest of the page.
        remainingLimit -= tasks.Count;

        foreach (var task in tasks)
        {
            results.Add(OzHttpApiV2MessageMapper.ToMessageResponse(task, folder, view));
        }
    }
}
