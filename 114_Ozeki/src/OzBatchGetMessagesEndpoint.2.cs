/*
 * Answers a batch lookup. The body is deserialized, its IDs are checked by the batch ID validator,
 * and the view is parsed once. Each ID is then looked up on its own and becomes a result item
 * holding either a mapped message or an error. A missing message does not abort the call, so a
 * request that passes validation gets 200, with success flags in the same order as the validated
 * ID list.
 */
using Ozeki.HttpApiV2.Domain;
using Ozeki.HttpApiV2.Models;

namespace Ozeki;

/// <summary>
/// Implements <c>POST /api/v2/messages:batch-get</c>.
/// Retrieves multiple message details by their IDs in a single call.
/// </summary>
public sealed class OzBatchGetMessagesEndpoint : IOzHttpApiV2Endpoint
{
    public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // Without a resolved user the request fails as unauthorized before the body is read.
        OzC user =
            context.User ?? throw OzHttpApiV2Exception.Unauthorized(
                "User context is not available.");

        var request =
            OzHttpApiV2Json.Deserialize<OzBatchGetMessagesRequest>(context.RawBody);

        IReadOnlyList<string> messageIds =
            OzBatchMessageIdValidator.Require(request.MessageIds);

        // The view is parsed before any lookup, so an invalid view rejects the whole batch rather
        // than single items.
        OzMessageView view = ParseView(request.View);

        var response = new OzBatchGetMessagesResponse(
            messageIds
                .Select(messageId => ToResultItem(user, messageId, view))
                .ToList());

        return new OzHttpApiV2EndpointResult(
            StatusCode: 200,
            Body: OzHttpApiV2Json.Serialize(response));
    }

    private static OzMessageView ParseView(string? rawView)
    {
        // An absent, empty or whitespace-only view falls back to Basic; any other text must parse
        // or a validation error is thrown.
        if (string.IsNullOrWhiteSpace(rawView))
        {
            return OzMessageView.Basic;
        }

        if (!rawView.TryParseView(out OzMessageView parsedView))
        {
            throw OzHttpApiV2Exception.ValidationError(
                $"Invalid view '{rawView}'.",
                "Field 'view' must be one of: 'basic', 'status_only', 'full'.");
        }

        return parsedView.ResolveEffectiveView();
    }

    /// <summary>
    /// Looks up a single message and wraps it in a per-message result item.
    /// A missing message becomes a failed item instead of failing the whole batch.
    /// </summary>
    private static OzBatchGetResultItem ToResultItem(
        OzC user,
        string messageId,
        OzMessageView view)
    {
        OzLocatedMessage? located = OzMessageLocator.Find(user, messageId);

        if (located is not { } found)
        {
            // The not-found exception is built but not thrown; its error is copied into the item
            // so the remaining IDs are still processed.
            return ToFailureItem(messageId, OzMessageNotFound.For(messageId));
        }

        OzMessageResponse message =
            OzHttpApiV2MessageMapper.ToMessageResponse(found.Task, found.Folder, view);

        return new OzBatchGetResultItem(messageId, true, message, null);
    }

    private static OzBatchGetResultItem ToFailureItem(
        string messageId,
        OzHttpApiV2Exception failure)
    {
        OzApiErrorResponse errorResponse = failure.ToApiErrorResponse();

        // Failure items carry no message and have success set to false; only the Error part of the
        // converted response is kept.
        return new OzBatchGetResultItem(messageId, false, null, errorResponse.Error);
    }
}
