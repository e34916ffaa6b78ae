using System;

namespace Ozeki;

/// <summary>
/// Utility helpers for resolving the authenticated user's webhook Power attributes.
/// </summary>
public static class OzHttpApiV2WebhookPower
{
    /// <summary>
    /// Extracts and validates the valid webhook target URL configuration from the user's Power host.
    /// </summary>
    /// <param name="context">The current V2 endpoint execution context.</param>
    /// <returns>The resolved webhook automation power instance.</returns>
    /// <exception cref="OzHttpApiV2Exception">Thrown when the user context is missing or no active webhook URL is configured.</exception>
    public static OzPowerApiWebhook Resolve(OzHttpApiV2Context context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // A missing user is reported as 401 before any webhook lookup.
        OzC user = context.User ?? throw OzHttpApiV2Exception.Unauthorized("User context is not available.");
        OzPowerApiWebhook? webhook = user.PowerHost.GetPower<OzPowerApiWebhook>();
        // A webhook power with a blank URL is treated the same as having no webhook: 404.
        if (webhook == null || string.IsNullOrWhiteSpace(webhook.Conf_ApiWebhook.Url))
        {
            throw OzHttpApiV2Exception.NotFound(
                "No webhook is currently configured for this account.",
                "Register a webhook using POST /api/v2/webhook or PUT /api/v2/webhook.");
        }

        return webhook;
    }
}
