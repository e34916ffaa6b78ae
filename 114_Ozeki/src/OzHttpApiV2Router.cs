/*
 * Maps an uppercase HTTP method and a normalized path onto one of fifteen endpoint handlers.
 * MatchRoute splits the path into segments and requires the "/api/v2/<resource>" prefix. It then
 * dispatches on the third segment to the webhook, media or messages matcher, each of which checks
 * the segment count and method and extracts any id or file path into the returned route match.
 * Literal segments match case-insensitively, but methods are compared ordinally, so callers must
 * pass uppercase methods. Failures are OzHttpApiV2Exceptions: 404 for unknown paths or invalid
 * ids, 405 for a wrong method, and 400 for a missing media file path.
 */
using System;

namespace Ozeki;

/// <summary>
/// Stateless router resolving incoming HTTP method and path strings against the API V2 specification.
/// Extracts path parameters and binds matches to endpoint handler instances.
/// </summary>
public sealed class OzHttpApiV2Router
{
    /// <summary>
    /// Handlers are created once per router, and the same instances are placed in every route match
    /// this router returns.
    /// </summary>
    readonly OzSendMessageEndpoint _sendMessage = new OzSendMessageEndpoint();
    readonly OzBatchSendMessagesEndpoint _batchSendMessages = new OzBatchSendMessagesEndpoint();
    readonly OzGetMessageEndpoint _getMessage = new OzGetMessageEndpoint();
    readonly OzListMessagesEndpoint _listMessages = new OzListMessagesEndpoint();
    readonly OzBatchGetMessagesEndpoint _batchGetMessages = new OzBatchGetMessagesEndpoint();
    readonly OzDeleteMessageEndpoint _deleteMessage = new OzDeleteMessageEndpoint();
    readonly OzBatchDeleteMessagesEndpoint _batchDeleteMessages = new OzBatchDeleteMessagesEndpoint();
    readonly OzConfigureWebhookEndpoint _configureWebhook = new OzConfigureWebhookEndpoint();
    readonly OzGetWebhookEndpoint _getWebhook = new OzGetWebhookEndpoint();
    readonly OzDeleteWebhookEndpoint _deleteWebhook = new OzDeleteWebhookEndpoint();
    readonly OzUploadMediaEndpoint _uploadMedia = new OzUploadMediaEndpoint();
    readonly OzListMediaEndpoint _listMedia = new OzListMediaEndpoint();
    readonly OzDownloadMediaEndpoint _downloadMedia = new OzDownloadMediaEndpoint();
    readonly OzDownloadMediaFileEndpoint _downloadMediaFile = new OzDownloadMediaFileEndpoint();
    readonly OzDeleteMediaEndpoint _deleteMedia = new OzDeleteMediaEndpoint();

    /// <summary>
    /// Matches the incoming HTTP method and path against known routes.
    /// </summary>
    /// <param name="httpMethod">Normalized uppercase HTTP method (e.g. "GET").</param>
    /// <param name="path">Normalized URL path without query parameters (e.g. "/api/v2/messages/msg-id").</param>
    /// <returns>A successful match containing the handler and extracted parameters.</returns>
    /// <exception cref="OzHttpApiV2Exception">Thrown when the path does not match or method is disallowed.</exception>
    public OzHttpApiV2RouteMatch MatchRoute(string httpMethod, string path)
    {
        // Defensive normalization on Core boundary
        string[] segments = SplitPathSegments(path);

        // Match Base Prefix /api/v2
        ValidateBasePrefix(segments, path);

        // Match Resource Type
        return MatchResource(httpMethod, path, segments);
    }

    /// <summary>
    /// RemoveEmptyEntries collapses doubled, leading and trailing slashes, so "//api//v2/messages/"
    /// becomes ["api","v2","messages"]. A null path yields no segments, which the prefix check then
    /// rejects with 404.
    /// </summary>
    static string[] SplitPathSegments(string? path)
    {
        string normalized = path ?? string.Empty;
        return normalized.Split('/', StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Requiring at least three segments is what makes segments[2] safe in MatchResource; "/api/v2"
    /// alone is a 404.
    /// </summary>
    static void ValidateBasePrefix(string[] segments, string path)
    {
        // Base path is "/api/v2/..."
        if (segments.Length < 3 || !segments[0].Equals("api", StringComparison.OrdinalIgnoreCase) ||
            !segments[1].Equals("v2", StringComparison.OrdinalIgnoreCase))
        {
            throw OzHttpApiV2Exception.NotFound($"Endpoint '{path}' was not found.",
                "Verify that the URL path starts with '/api/v2/' and matches a supported endpoint.");
        }
    }

    OzHttpApiV2RouteMatch MatchResource(string method, string path, string[] segments)
    {
        string resourceType = segments[2];

        if (resourceType.Equals("webhook", StringComparison.OrdinalIgnoreCase))
        {
            return MatchWebhookResource(method, path, segments);
        }

        if (resourceType.Equals("media", StringComparison.OrdinalIgnoreCase))
        {
            return MatchMediaResource(method, path, segments);
        }

        // A custom verb stays inside one segment because only '/' separates segments, so
        // "messages:batchSend" is caught by the prefix test.
        if (resourceType.Equals("messages", StringComparison.OrdinalIgnoreCase) ||
            resourceType.StartsWith("messages:", StringComparison.OrdinalIgnoreCase))
        {
            return MatchMessagesResource(method, path, segments);
        }

        throw OzHttpApiV2Exception.NotFound($"Endpoint '{path}' was not found.",
            "Verify that the URL path matches a valid V2 resource ('messages', 'webhook', or 'media').");
    }

    OzHttpApiV2RouteMatch MatchMediaResource(string method, string path, string[] segments)
    {
        // Index 3 is safe below because this branch handles the only shorter case.
        if (segments.Length == 3)
        {
            return MatchMediaRoot(method, path);
        }

        // "files" is tested before the length check, so file paths of any depth reach the file
        // route, and the literal "files" always selects it instead of a media id.
        if (segments[3].Equals("files", StringComparison.OrdinalIgnoreCase))
        {
            return MatchGlobalMediaFileRoute(method, path, segments);
        }

        if (segments.Length != 4)
        {
            // A media id route needs exactly four segments; "/api/v2/media/abc/x" is a 404.
            throw OzHttpApiV2Exception.NotFound($"Endpoint '{path}' was not found.",
                "Use '/api/v2/media/{mediaId}' for user media or '/api/v2/media/files/{relativeFilePath}' for file downloads.");
        }

        return MatchSingleUserMediaRoute(method, path, segments[3]);
    }

    OzHttpApiV2RouteMatch MatchMediaRoot(string method, string path)
    {
        return method switch
        {
            "POST" => new OzHttpApiV2RouteMatch(MessageId: null, Endpoint: _uploadMedia),
            "GET" => new OzHttpApiV2RouteMatch(MessageId: null, Endpoint: _listMedia),
            _ => throw OzHttpApiV2Exception.MethodNotAllowed(method, path)
        };
    }

    OzHttpApiV2RouteMatch MatchGlobalMediaFileRoute(string method, string path, string[] segments)
    {
        // The method is checked before the segment count, so "POST /api/v2/media/files" returns
        // 405 rather than 400.
        if (method != "GET")
        {
            throw OzHttpApiV2Exception.MethodNotAllowed(method, path);
        }

        if (segments.Length < 5)
        {
            throw OzHttpApiV2Exception.BadRequest("A relative file path is required under '/api/v2/media/files/'.",
                "Provide a file path such as '/api/v2/media/files/{relativeFilePath}'. Directory listing is not supported.");
        }

        // The relative path is cut from the original path string rather than rebuilt from
        // segments. This keeps inner slashes and leaves escapes undecoded:
        // "/api/v2/media/files/img/a.png" gives "img/a.png".
        string relativePath = ExtractGlobalMediaRelativePath(path);
        return new OzHttpApiV2RouteMatch(MessageId: null, Endpoint: _downloadMediaFile, MediaRelativePath: relativePath);
    }

    OzHttpApiV2RouteMatch MatchSingleUserMediaRoute(string method, string path, string rawMediaId)
    {
        // The id is validated before the method, so an invalid id with a wrong method returns 404,
        // not 405.
        string mediaId = ParseMediaId(rawMediaId);

        return method switch
        {
            "GET" => new OzHttpApiV2RouteMatch(MessageId: null, Endpoint: _downloadMedia, MediaId: mediaId),
            "DELETE" => new OzHttpApiV2RouteMatch(MessageId: null, Endpoint: _deleteMedia, MediaId: mediaId),
            _ => throw OzHttpApiV2Exception.MethodNotAllowed(method, path)
        };
    }

    static string ParseMediaId(string rawMediaId)
    {
        // Unescaping happens before trimming, so "%20abc" becomes "abc". Anything the resolver
        // rejects is reported as not found.
        string mediaId = Uri.UnescapeDataString(rawMediaId).Trim();
        if (!OzMediaPathResolver.IsValidMediaId(mediaId))
        {
            throw OzHttpApiV2Exception.NotFound($"Media '{mediaId}' was not found.",
                "Provide a valid alphanumeric media ID in '/api/v2/media/{mediaId}'.");
        }

        return mediaId;
    }

    static string ExtractGlobalMediaRelativePath(string path)
    {
        int idx = path.IndexOf("/api/v2/media/files/", StringComparison.OrdinalIgnoreCase);
        // This is reached even with five segments when doubled slashes break the literal prefix,
        // e.g. "/api/v2//media/files/x", and then answers 400. It also rejects a path ending right
        // at the prefix.
        if (idx < 0 || idx + "/api/v2/media/files/".Length >= path.Length)
        {
            throw OzHttpApiV2Exception.BadRequest("A relative file path is required under '/api/v2/media/files/'.",
                "Provide a file path such as '/api/v2/media/files/{relativeFilePath}'. Directory listing is not supported.");
        }

        return path.Substring(idx + "/api/v2/media/files/".Length);
    }

    OzHttpApiV2RouteMatch MatchWebhookResource(string method, string path, string[] segments)
    {
        // The webhook is a single resource with no id, so any extra segment is a 404. POST and PUT
        // both map to the configure handler.
        if (segments.Length != 3)
        {
            throw OzHttpApiV2Exception.NotFound($"Endpoint '{path}' was not found.",
                "The webhook resource path must be '/api/v2/webhook'.");
        }

        return method switch
        {
            "POST" => new OzHttpApiV2RouteMatch(MessageId: null, Endpoint: _configureWebhook),
            "PUT" => new OzHttpApiV2RouteMatch(MessageId: null, Endpoint: _configureWebhook),
            "GET" => new OzHttpApiV2RouteMatch(MessageId: null, Endpoint: _getWebhook),
            "DELETE" => new OzHttpApiV2RouteMatch(MessageId: null, Endpoint: _deleteWebhook),
            _ => throw OzHttpApiV2Exception.MethodNotAllowed(method, path)
        };
    }

    OzHttpApiV2RouteMatch MatchMessagesResource(string method, string path, string[] segments)
    {
        // Three segments mean the collection or a custom verb, and four mean a single message. Any
        // other count is a 404.
        return segments.Length switch
        {
            3 => MatchMessagesCollectionOrCustomVerb(method, path, segments[2]),
            4 => MatchSingleMessageRoute(method, path, segments[3]),
            _ => throw OzHttpApiV2Exception.NotFound($"Endpoint '{path}' was not found.",
                "Verify that the URL path matches a valid messages endpoint or custom verb.")
        };
    }

    OzHttpApiV2RouteMatch MatchMessagesCollectionOrCustomVerb(string method, string path, string segment)
    {
        // The verb is the text after the first colon, compared in lower case so ":BatchSend" also
        // matches. An empty verb such as "messages:" ends in the not-found branch.
        int colonIdx = segment.IndexOf(':');
        if (colonIdx < 0)
        {
            return MatchMessagesRoot(method, path);
        }

        string verb = segment.Substring(colonIdx + 1);
        return verb.ToLowerInvariant() switch
        {
            "batchsend" => MatchPostOnlyRoute(method, path, _batchSendMessages),
            "batchget" => MatchPostOnlyRoute(method, path, _batchGetMessages),
            "batchdelete" => MatchPostOnlyRoute(method, path, _batchDeleteMessages),
            _ => throw OzHttpApiV2Exception.NotFound($"Custom verb ':{verb}' on messages endpoint was not found.",
                "Supported batch verbs on messages are ':batchSend', ':batchGet', and ':batchDelete'.")
        };
    }

    OzHttpApiV2RouteMatch MatchMessagesRoot(string method, string path)
    {
        return method switch
        {
            "POST" => new OzHttpApiV2RouteMatch(MessageId: null, Endpoint: _sendMessage),
            "GET" => new OzHttpApiV2RouteMatch(MessageId: null, Endpoint: _listMessages),
            _ => throw OzHttpApiV2Exception.MethodNotAllowed(method, path)
        };
    }

    /// <summary>
    /// Batch verbs accept POST only; any other method returns 405 for the full path.
    /// </summary>
    static OzHttpApiV2RouteMatch MatchPostOnlyRoute(string method, string path, IOzHttpApiV2Endpoint endpoint)
    {
        return method == "POST"
            ? new OzHttpApiV2RouteMatch(MessageId: null, Endpoint: endpoint)
            : throw OzHttpApiV2Exception.MethodNotAllowed(method, path);
    }

    OzHttpApiV2RouteMatch MatchSingleMessageRoute(string method, string path, string rawMessageId)
    {
        // The method is resolved before the id is parsed, so an unsupported method returns 405
        // even when the id is blank.
        IOzHttpApiV2Endpoint endpoint = method switch
        {
            "GET" => _getMessage,
            "DELETE" => _deleteMessage,
            _ => throw OzHttpApiV2Exception.MethodNotAllowed(method, path)
        };

        string messageId = ParseMessageId(rawMessageId);
        return new OzHttpApiV2RouteMatch(MessageId: messageId, Endpoint: endpoint);
    }

    static string ParseMessageId(string rawMessageId)
    {
        // Unescaping happens after segment splitting, so an encoded slash survives inside the id
        // ("a%2Fb" becomes "a/b"). "%20" unescapes to a blank id and is a 404. Surrounding spaces
        // are trimmed only after the blank check.
        string messageId = Uri.UnescapeDataString(rawMessageId);
        if (string.IsNullOrWhiteSpace(messageId))
        {
            throw OzHttpApiV2Exception.NotFound("Message ID was not provided in the URL path.",
                "Provide a valid non-empty message ID in the URL path, e.g., '/api/v2/messages/{messageId}'.");
        }

        return messageId.Trim();
    }

}
