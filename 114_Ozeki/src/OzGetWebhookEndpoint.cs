/*
 * Returns the user's current webhook settings with status 200, resolving the webhook power
 * directly from the request context. The secret field is always sent as null, so the secret
 * appears only in create or replace responses.
 */
using Ozeki.HttpApiV2.Models;

namespace Ozeki;

/// <summary>
/// Implements <c>GET /api/v2/webhook</c>.
/// Returns the current webhook configuration for the authenticated user.
/// </summary>
public sealed class OzGetWebhookEndpoint : IOzHttpApiV2Endpoint
{
    public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
    {
        ArgumentNullException.ThrowIfNull(context);

        OzPowerApiWebhook power = OzHttpApiV2WebhookPower.Resolve(context);
        OzConf_ApiWebhook conf = power.Conf_ApiWebhook;

        var payload = new OzWebhookResponse(
            conf.ID,
            conf.Url,
            conf.GetEventList(),
            null);

        return new OzHttpApiV2EndpointResult(
            StatusCode: 200,
            JsonBody: OzHttpApiV2Json.Serialize(payload));
    }
}
