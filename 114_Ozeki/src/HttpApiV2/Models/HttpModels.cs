using System.Collections.Generic;

namespace Ozeki.HttpApiV2.Models;

/// <summary>
/// Webhook response returned by create/get/list operations.
/// </summary>
/// <param name="WebhookId">Webhook identifier.</param>
/// <param name="Url">Endpoint that receives events.</param>
/// <param name="Events">Subscribed event types.</param>
/// <param name="Secret">Signing secret.</param>
public sealed record OzWebhookResponse(
    string WebhookId,
    string Url,
    IReadOnlyList<string> Events,
    string Secret);

/// <summary>
/// Known webhook event type identifiers.
/// </summary>
public static class OzWebhookEventTypes
{
    /// <summary>
    /// These strings are matched against subscriptions, so changing one breaks existing webhooks.
    /// </summary>
    public const string MessageReceived = "message.received";
    /// <summary>
    /// Add any new event constant to All, or it cannot be subscribed to.
    /// </summary>
    public const string MessageStatusUpdated = "message.status.updated";

    /// <summary>
    /// All event type identifiers that can be subscribed to.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
    [
        MessageReceived,
        MessageStatusUpdated
    ];
}
