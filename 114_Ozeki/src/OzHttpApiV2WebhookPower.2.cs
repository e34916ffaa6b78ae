using System;

namespace Ozeki
{
    /// <summary>
    /// Resolves the <see cref="OzPowerApiWebhook"/> instance for the current HTTP API V2 context.
    /// </summary>
    public static class OzHttpApiV2WebhookPower
    {
        /// <summary>
        /// Gets the <see cref="OzPowerApiWebhook"/> power for the user in the context.
        /// Throws <see cref="OzHttpApiV2Exception"/> if not configured.
        /// </summary>
        /// <param name="context">The HTTP API V2 context.</param>
        /// <returns>The configured <see cref="OzPowerApiWebhook"/> instance.</returns>
        public static OzPowerApiWebhook Resolve(Ozeki.OzHttpApiV2Context context)
        {
            ArgumentNullException.ThrowIfNull(context);

            OzC user = context.User ?? throw OzHttpApiV2Exception.Unauthorized("User context is not available.");

            // A power with a blank URL counts as unconfigured, the same as no power at all.
            OzPowerApiWebhook webhook = user.PowerHost.GetPower<OzPowerApiWebhook>();
            if (webhook is null || string.IsNullOrWhiteSpace(webhook.Conf_ApiWebhook.Url))
            {
                throw OzHttpApiV2Exception.NotFound(
                    "No webhook is currently configured for this account.",
                    "Register a webhook using POST /api/v2/webhook or PUT /api/v2/webhook.");
            }

            return webhook;
        }
    }
}
