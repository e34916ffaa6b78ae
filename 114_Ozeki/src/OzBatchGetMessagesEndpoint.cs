/*
 * Fetches a batch of messages for the authenticated user, taking the message IDs and an optional
 * view name from the JSON body. The view is parsed once before any lookup, so an invalid view
 * rejects the whole request. Each ID is then located and mapped on its own into a success or
 * not-found result item, in request order, and all items are returned with status 200.
 */
using Newtonsoft.Json;
using Ozeki.HttpApiV2.Domain;
using Ozeki.HttpApiV2.Models;

namespace Ozeki;

#pragma warning disable CS1591

/// <summary>
/// Handles <c>POST /api/v2/messages/get</c> with JSON body <c>{ "messageIds": [ ... ], "view": "..." }</c>.
/// </summary>
public sealed class OzBatchGetMessagesEndpoint : IOzHttpApiV2Endpoint
{
    /// <inheritdoc />
    public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
    {
        ArgumentNullException.ThrowIfNull(context);
        var user = context.User ?? throw OzHttpApiV2Exception.Unauthorized("User context is not available.");
        var request = OzHttpApiV2Json.Deserialize<OzBatchGetMessagesRequest>(context.RawBody);
        var ids = OzBatchMessageIdValidator.Require(request.MessageIds);
        var view = ParseView(request.View);
        var resultItems = ids.Select(messageId => ToResultItem(user, messageId, view)).ToList();
        var response = new OzBatchGetMessagesResponse(resultItems);
        var body = OzHttpApiV2Json.Serialize(response);
        return new OzHttpApiV2EndpointResult(200, body);
    }

    /// <summary>
    /// A null, empty or whitespace view falls back to Basic. A recognised name is passed through
    /// ResolveEffectiveView, so the view used for mapping may differ from the one that was parsed.
    /// </summary>
    private static OzMessageView ParseView(string? rawView)
    {
        if (string.IsNullOrWhiteSpace(rawView))
        {
            return OzMessageView.Basic;
        }

        if (!OzMessageViewExtensions.TryParseView(rawView, out var view))
        {
            throw OzHttpApiV2Exception.ValidationError(
                $"Invalid view '{rawView}'.",
                "Field 'view' must be one of: 'basic', 'status_only', 'full'.");
        }

        return view.ResolveEffectiveView();
    }

    private static OzBatchGetResultItem ToResultItem(OzC user, string messageId, OzMessageView view)
    {
        // A null locator result becomes a per-item failure rather than an exception, so one
        // missing ID does not affect the others.
        if (OzMessageLocator.Find(user, messageId) is not { } located)
        {
            return ToFailureItem(messageId, OzMessageNotFound.For(messageId));
        }

        var message = OzHttpApiV2MessageMapper.ToMessageResponse(located.Task, located.Folder, view, user);
        return new OzBatchGetResultItem(messageId, true, message, null);
    }

    private static OzBatchGetResultItem ToFailureItem(string messageId, OzHttpApiV2Exception failure)
    {
        return new OzBatchGetResultItem(messageId, false, null, failure.ToApiErrorResponse().Error);
    }
}
#pragma warning restore CS1591
