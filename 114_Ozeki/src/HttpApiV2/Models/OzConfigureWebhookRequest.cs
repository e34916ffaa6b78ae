namespace Ozeki.HttpApiV2.Models;

/// <summary>
/// Webhook configuration request model.
/// </summary>
/// <param name="Url">Webhook URL to receive event notifications</param>
/// <param name="Events">Event types to monitor (e.g., MessageReceived, MessageStatusUpdated)</param>
public sealed record OzConfigureWebhookRequest(string Url, IReadOnlyList<string> Events);
