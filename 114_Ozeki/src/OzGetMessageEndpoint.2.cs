/*
 * Returns one message, found by the ID in the URL path across the user's folders and mapped with a
 * view chosen by the optional "view" query parameter. A missing user, a missing route ID, an
 * invalid view or an unknown message each throws. Otherwise the mapped message is serialized with
 * status 200.
 */
using Ozeki.HttpApiV2.Domain;

namespace Ozeki;

/// <summary>
/// Implements <c>GET /api/v2/messages/{messageId}</c>.
/// Returns the current state of any message owned by the authenticated user,
/// regardless of which lifecycle folder it currently sits in.
/// </summary>
public sealed class OzGetMessageEndpoint : IOzHttpApiV2Endpoint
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

        // The null-conditional read makes a request without a query string behave like one with no
        // view, which gives Basic.
        OzMessageView view = ParseView(context.RawRequest.Context.Request.QueryString?["view"]);

        OzLocatedMessage? located = OzMessageLocator.Find(user, messageId);

        if (located is not { } found)
        {
            // Unlike the batch lookup, a missing message here is thrown rather than reported as a
            // failed item.
            throw OzMessageNotFound.For(messageId);
        }

        var payload = OzHttpApiV2MessageMapper.ToMessageResponse(found.Task, found.Folder, view);

        return new OzHttpApiV2EndpointResult(
            StatusCode: 200,
            Body: OzHttpApiV2Json.Serialize(payload));
    }

    private static OzMessageView ParseView(string? rawView)
    {
        if (string.IsNullOrWhiteSpace(rawView))
        {
            return OzMessageView.Basic;
        }

        if (!rawView.TryParseView(out OzMessageView parsedView))
        {
            throw OzHttpApiV2Exception.ValidationError(
                $"Invalid view '{rawView}'.",
                "Parameter 'view' must be one of: 'basic', 'status_only', 'full'.");
        }

        // The parsed value is not used directly; ResolveEffectiveView decides which view is handed
        // to the mapper.
        return parsedView.ResolveEffectiveView();
    }
}
