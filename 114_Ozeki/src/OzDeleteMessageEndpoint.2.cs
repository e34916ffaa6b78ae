/*
 * Deletes one message, identified by the ID in the URL path, through the message deleter and
 * answers 204 with no body. A missing user, a missing route ID, or a false result from the deleter
 * each ends in an error instead.
 */
namespace Ozeki;

/// <summary>
/// Implements <c>DELETE /api/v2/messages/{messageId}</c>.
/// Removes the message task from whichever folder currently holds it.
/// </summary>
public sealed class OzDeleteMessageEndpoint : IOzHttpApiV2Endpoint
{
    public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
    {
        ArgumentNullException.ThrowIfNull(context);

        OzC? user = context.User;

        if (user is null)
        {
            throw OzHttpApiV2Exception.Unauthorized("User context is not available.");
        }

        string messageId =
            context.Route.MessageId
            ?? throw OzHttpApiV2Exception.NotFound(
                "Message ID was not provided in the URL path.",
                "Provide a valid message ID in the URL path, e.g., '/api/v2/messages/{messageId}'.");

        // A false result from TryDelete is reported to the client as not found.
        if (!OzMessageDeleter.TryDelete(user, messageId))
        {
            throw OzMessageNotFound.For(messageId);
        }

        return new OzHttpApiV2EndpointResult(
            StatusCode: 204,
            Body: null);
    }
}
