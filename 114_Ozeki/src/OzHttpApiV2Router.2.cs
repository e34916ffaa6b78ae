/*
 * Maps an upper-case HTTP method and a normalized path to one of the message or webhook endpoints.
 * The path is split into segments, the first two must be api and v2, and the third selects the
 * resource; the segment count and method then pick the handler. Batch operations use a colon verb
 * on the messages segment and accept only POST, while a fourth segment is taken as a URL-encoded
 * message ID. Unknown paths raise 404, and a known path with an unsupported method raises 405,
 * both as OzHttpApiV2Exception.
 */
using System;
using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// Dispatches incoming HTTP requests directly to specialized resource endpoint implementations.
    /// </summary>
    public sealed class OzHttpApiV2Router
    {
        /// <summary>
        /// One instance of each endpoint is created per router and returned for every matching
        /// request, so the endpoint objects are shared across requests.
        /// </summary>
        private readonly OzSendMessageEndpoint _sendMessage = new OzSendMessageEndpoint();
        private readonly OzBatchSendMessagesEndpoint _batchSendMessages = new OzBatchSendMessagesEndpoint();
        private readonly OzGetMessageEndpoint _getMessage = new OzGetMessageEndpoint();
        private readonly OzListMessagesEndpoint _listMessages = new OzListMessagesEndpoint();
        private readonly OzBatchGetMessagesEndpoint _batchGetMessages = new OzBatchGetMessagesEndpoint();
        private readonly OzDeleteMessageEndpoint _deleteMessage = new OzDeleteMessageEndpoint();
        private readonly OzBatchDeleteMessagesEndpoint _batchDeleteMessages = new OzBatchDeleteMessagesEndpoint();
        private readonly OzConfigureWebhookEndpoint _configureWebhook = new OzConfigureWebhookEndpoint();
        private readonly OzGetWebhookEndpoint _getWebhook = new OzGetWebhookEndpoint();
        private readonly OzDeleteWebhookEndpoint _deleteWebhook = new OzDeleteWebhookEndpoint();

        /// <summary>
        /// Matches a request path and HTTP method to the corresponding endpoint implementation.
        /// </summary>
        /// <param name="httpMethod">The HTTP method of the request.</param>
        /// <param name="path">The normalized, trimmed URL path.</param>
        /// <returns>A populated <see cref="OzHttpApiV2RouteMatch"/> struct.</returns>
        public OzHttpApiV2RouteMatch MatchRoute(string httpMethod, string path)
        {
            string[] segments = SplitPathSegments(path);
            ValidateBasePrefix(segments, path);
            return MatchResource(httpMethod, path, segments);
        }

        private static string[] SplitPathSegments(string path)
        {
            // Empty entries are dropped, so repeated or trailing slashes do not change the match,
            // and a null path yields zero segments.
            return (path ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries);
        }

        private static void ValidateBasePrefix(string[] segments, string path)
        {
            // At least three segments are required because MatchResource reads segment 2
            // unconditionally, and the api/v2 prefix is compared case-insensitively.
            if (segments.Length < 3
                || !segments[0].Equals("api", StringComparison.OrdinalIgnoreCase)
                || !segments[1].Equals("v2", StringComparison.OrdinalIgnoreCase))
            {
                throw OzHttpApiV2Exception.NotFound(
                    $"Endpoint '{path}' was not found.",
                    "Verify that the URL path starts with '/api/v2/' and matches a supported endpoint.");
            }
        }

        private OzHttpApiV2RouteMatch MatchResource(string method, string path, string[] segments)
        {
            string resource = segments[2];
            if (resource.Equals("webhook", StringComparison.OrdinalIgnoreCase))
            {
                return MatchWebhookResource(method, path, segments);
            }

            // 'messages:batchGet' passes this check, so custom verbs reach the messages matcher
            // with the verb still attached to the segment.
            if (resource.Equals("messages", StringComparison.OrdinalIgnoreCase)
                || resource.StartsWith("messages:", StringComparison.OrdinalIgnoreCase))
            {
                return MatchMessagesResource(method, path, segments);
            }

            throw OzHttpApiV2Exception.NotFound(
                $"Endpoint '{path}' was not found.",
                "Verify that the URL path matches a valid V2 resource ('messages' or 'webhook').");
        }

        private OzHttpApiV2RouteMatch MatchWebhookResource(string method, string path, string[] segments)
        {
            // Any extra segment, such as '/api/v2/webhook/x', is a 404 rather than a method error.
            if (segments.Length != 3)
            {
                throw OzHttpApiV2Exception.NotFound(
                    $"Endpoint '{path}' was not found.",
                    "The webhook resource path must be '/api/v2/webhook'.");
            }

            // Method strings are matched case-sensitively, which relies on OzHttpApiV2Context
            // upper-casing them; POST and PUT both go to the configure endpoint.
            return method switch
            {
                "POST" => new OzHttpApiV2RouteMatch(MessageId: null, _configureWebhook),
                "PUT" => new OzHttpApiV2RouteMatch(MessageId: null, _configureWebhook),
                "GET" => new OzHttpApiV2RouteMatch(MessageId: null, _getWebhook),
                "DELETE" => new OzHttpApiV2RouteMatch(MessageId: null, _deleteWebhook),
                _ => throw OzHttpApiV2Exception.MethodNotAllowed(method, path)
            };
        }

        private OzHttpApiV2RouteMatch MatchMessagesResource(string method, string path, string[] segments)
        {
            // Three segments mean the collection or a colon verb, four mean a single message ID,
            // and anything longer is a 404.
            return segments.Length switch
            {
                3 => MatchMessagesCollectionOrCustomVerb(method, path, segments[2]),
                4 => MatchSingleMessageRoute(method, path, segments[3]),
                _ => throw OzHttpApiV2Exception.NotFound(
                    $"Endpoint '{path}' was not found.",
                    "Verify that the URL path matches a valid messages endpoint or custom verb.")
            };
        }

        private OzHttpApiV2RouteMatch MatchMessagesCollectionOrCustomVerb(string method, string path, string segment)
        {
            int colonIndex = segment.IndexOf(':');
            if (colonIndex < 0)
            {
                // A plain 'messages' segment with no colon is the collection itself, where POST
                // sends and GET lists.
                return MatchMessagesRoot(method, path);
            }

            // The verb is everything after the first colon and is matched case-insensitively, so
            // 'messages:batchDelete' yields 'batchdelete'. An empty verb after a trailing colon
            // falls to the unknown-verb 404.
            string verb = segment[(colonIndex + 1)..];
            return verb.ToLowerInvariant() switch
            {
                "batchsend" => MatchPostOnlyRoute(method, path, _batchSendMessages),
                "batchget" => MatchPostOnlyRoute(method, path, _batchGetMessages),
                "batchdelete" => MatchPostOnlyRoute(method, path, _batchDeleteMessages),
                _ => throw OzHttpApiV2Exception.NotFound(
                    $"Custom verb ':{verb}' on messages endpoint was not found.",
                    "Supported batch verbs on messages are ':batchSend', ':batchGet', and ':batchDelete'.")
            };
        }

        private OzHttpApiV2RouteMatch MatchMessagesRoot(string method, string path)
        {
            return method switch
            {
                "POST" => new OzHttpApiV2RouteMatch(MessageId: null, _sendMessage),
                "GET" => new OzHttpApiV2RouteMatch(MessageId: null, _listMessages),
                _ => throw OzHttpApiV2Exception.MethodNotAllowed(method, path)
            };
        }

        private static OzHttpApiV2RouteMatch MatchPostOnlyRoute(string method, string path, IOzHttpApiV2Endpoint endpoint)
        {
            // Any method other than POST, including GET, is rejected with 405 for the batch verbs.
            return method == "POST"
                ? new OzHttpApiV2RouteMatch(MessageId: null, endpoint)
                : throw OzHttpApiV2Exception.MethodNotAllowed(method, path);
        }

        private OzHttpApiV2RouteMatch MatchSingleMessageRoute(string method, string path, string rawMessageId)
        {
            // The method is checked before the ID is parsed, so an unsupported method on a blank
            // ID reports 405, not 404.
            IOzHttpApiV2Endpoint endpoint = method switch
            {
                "GET" => _getMessage,
                "DELETE" => _deleteMessage,
                _ => throw OzHttpApiV2Exception.MethodNotAllowed(method, path)
            };

            return new OzHttpApiV2RouteMatch(ParseMessageId(rawMessageId), endpoint);
        }

        private static string ParseMessageId(string rawMessageId)
        {
            // Percent-escapes are decoded before the blank check, so '%20' becomes a space and is
            // rejected as a missing ID, while 'abc%20' is accepted and trimmed to 'abc'.
            string messageId = Uri.UnescapeDataString(rawMessageId);
            if (string.IsNullOrWhiteSpace(messageId))
            {
                throw OzHttpApiV2Exception.NotFound(
                    "Message ID was not provided in the URL path.",
                    "Provide a valid non-empty message ID in the URL path, e.g., '/api/v2/messages/{messageId}'.");
            }

            return messageId.Trim();
        }
    }
}
