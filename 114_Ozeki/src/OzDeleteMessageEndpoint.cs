using Ozeki.HttpApiV2.Domain;
using Ozeki.HttpApiV2.Models;

namespace Ozeki;

/// <summary>
/// Deletes the message with the given ID and returns HTTP 204.
/// </summary>
public sealed class OzDeleteMessageEndpoint : IOzHttpApiV2Endpoint
{
    /// <summary>
    /// Deletes the message with the given ID if it still exists in one of Ozeki's message queues.
    /// </summary>
    public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
    {
        ArgumentNullException.ThrowIfNull(context);

        OzC user = context.User ?? throw OzHttpApiV2Exception.Unauthorized("User context is not available.");
        // A missing route ID is reported as 404, the same status as an unknown ID.
        string messageId = context.Route.MessageId ?? throw OzHttpApiV2Exception.NotFound(
            "Message ID was not provided in the URL path.", "Provide a valid message ID in the URL path, e.g., '/api/v2/messages/{messageId}'.");

        // A message that never existed and one that was already removed both give 404.
        if (!OzMessageDeleter.TryDelete(user, messageId))
            throw OzMessageNotFound.For(messageId);

        return new OzHttpApiV2EndpointResult(StatusCode: 204);
    }
}
