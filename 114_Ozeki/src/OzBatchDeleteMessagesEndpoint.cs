/*
 * Deletes a batch of messages for the authenticated user, taking the message IDs from the JSON
 * body and attempting each deletion on its own. Every ID gets one result item, in request order,
 * and the response is 200 even when some or all deletions fail. Only a missing user or a rejected
 * ID list stops the whole request.
 */
using Ozeki.HttpApiV2.Models;

namespace Ozeki;

#pragma warning disable CS1591

/// <summary>
/// Handles <c>POST /api/v2/messages/delete</c> with JSON body <c>{ "messageIds": [ ... ] }</c>.
/// </summary>
public sealed class OzBatchDeleteMessagesEndpoint : IOzHttpApiV2Endpoint
{
    /// <inheritdoc />
    public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
    {
        ArgumentNullException.ThrowIfNull(context);
        var user = context.User ?? throw OzHttpApiV2Exception.Unauthorized("User context is not available.");
        var request = OzHttpApiV2Json.Deserialize<OzBatchDeleteRequest>(context.RawBody);
        var ids = OzBatchMessageIdValidator.Require(request.MessageIds);
        var resultItems = ids.Select(messageId => DeleteOne(user, messageId)).ToList();
        var response = new OzBatchDeleteResponse(resultItems);
        var body = OzHttpApiV2Json.Serialize(response);
        return new OzHttpApiV2EndpointResult(200, body);
    }

    private static OzBatchDeleteResultItem DeleteOne(OzC user, string messageId)
    {
        // Any false result from TryDelete is reported as not found, with the error object taken
        // from the standard API error response.
        if (OzMessageDeleter.TryDelete(user, messageId))
        {
            return new OzBatchDeleteResultItem(messageId, true, null);
        }

        var notFound = OzMessageNotFound.For(messageId);
        var error = notFound.ToApiErrorResponse().Error;
        return new OzBatchDeleteResultItem(messageId, false, error);
    }
}
#pragma warning restore CS1591
