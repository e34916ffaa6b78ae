using Ozeki.HttpApiV2.Domain;
using Ozeki.HttpApiV2.Models;

namespace Ozeki;

/// <summary>
/// Retrieves one Ozeki 8 message by its ID.
/// </summary>
public sealed class OzGetMessageEndpoint : IOzHttpApiV2Endpoint
{
    /// <summary>
    /// Looks up the message with the given ID in Ozeki 8's queues and returns
    /// it as a normalized API response object; returns HTTP 404 if it doesn't exist.
    /// </summary>
    public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
    {
        ArgumentNullException.ThrowIfNull(context);

        OzC user = context.User ?? throw OzHttpApiV2Exception.Unauthorized("User context is not available.");
        string messageId = context.Route.MessageId ?? throw OzHttpApiV2Exception.NotFound(
            "Message ID was not provided in the URL path.", "Provide a valid message ID in the URL path, e.g., '/api/v2/messages/{messageId}'.");
        // The view is parsed before the lookup, so an invalid view gives a validation error even
        // when the message does not exist.
        OzMessageView detailView = ParseView(context.RawRequest.Context.Request.QueryString?["view"]);

        //Message wasn't found
        if (OzMessageLocator.Find(user, messageId) is not { } locatedMessage)
            throw OzMessageNotFound.For(messageId);

        //Successfully found the message. Mapping it into an OzMessageResponse.
        OzMessageResponse response = OzHttpApiV2MessageMapper.ToMessageResponse(locatedMessage.Task, locatedMessage.Folder, detailView, user);

        return new OzHttpApiV2EndpointResult(
            StatusCode: 200,
            JsonBody: OzHttpApiV2Json.Serialize(response)
        );
    }

    private static OzMessageView ParseView(string? rawView)
    {
        // A missing or blank view means Basic. A parsed view is passed through
        // ResolveEffectiveView rather than used as parsed, so the request and the response may not
        // use the same view name.
        if (String.IsNullOrWhiteSpace(rawView))
            return OzMessageView.Basic;

        if (!OzMessageViewExtensions.TryParseView(rawView, out OzMessageView view))
            throw OzHttpApiV2Exception.ValidationError(
                $"Invalid view '{rawView}'.", "Parameter 'view' must be one of: 'basic', 'status_only', 'full'.");

        return view.ResolveEffectiveView();
    }
}
