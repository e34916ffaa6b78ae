/*
 * Removes the user's webhook power and answers 204 with no body. The user check runs first, then
 * the webhook power is resolved from the context, then it is uninstalled.
 */
namespace Ozeki;

/// <summary>
/// Implements <c>DELETE /api/v2/webhook</c>.
/// Deletes the webhook configuration for the authenticated user.
/// </summary>
public sealed class OzDeleteWebhookEndpoint : IOzHttpApiV2Endpoint
{
    public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
    {
        ArgumentNullException.ThrowIfNull(context);

        OzC? user = context.User;

        if (user is null)
        {
            throw OzHttpApiV2Exception.Unauthorized("User context is not available.");
        }

        OzHttpApiV2WebhookPower.Resolve(context);

        user.PowerHost.UninstallPower(typeof(OzPowerApiWebhook));

        return new OzHttpApiV2EndpointResult(
            StatusCode: 204,
            JsonBody: null);
    }
}
