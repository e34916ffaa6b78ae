/*
 * Creates or replaces a user's webhook subscription, held as an OzPowerApiWebhook power installed
 * on the user's power host. The request is validated once, then the HTTP method picks the path.
 * POST refuses when a power with a non-blank URL exists, while PUT removes any existing power and
 * installs a new one. Both paths build a new power with a fresh secret and return its settings,
 * including that secret. A new subscription gets 201 and a Location header; a replacement gets
 * 200.
 */
using Ozeki.HttpApiV2.Models;

namespace Ozeki;

/// <summary>
/// Implements <c>POST /api/v2/webhook</c> (returns 409 if already configured)
/// and <c>PUT /api/v2/webhook</c> (never conflicts — replaces the existing config).
/// </summary>
public sealed class OzConfigureWebhookEndpoint : IOzHttpApiV2Endpoint
{
    public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
    {
        ArgumentNullException.ThrowIfNull(context);

        OzC user =
            context.User ?? throw OzHttpApiV2Exception.Unauthorized(
                "User context is not available.");

        var request = OzHttpApiV2Json.Deserialize<OzConfigureWebhookRequest>(context.RawBody);

        (string url, IReadOnlyList<string> events) = OzWebhookRequestValidator.Validate(request);

        // The comparison is exact and case-sensitive; any method other than "PUT" takes the POST
        // path.
        if (context.HttpMethod == "PUT")
        {
            return HandlePut(user, url, events);
        }

        return HandlePost(user, url, events);
    }

    // -------------------------------------------------------------------------
    // POST — fail with 409 if a webhook is already configured
    // -------------------------------------------------------------------------

    private static OzHttpApiV2EndpointResult HandlePost(
        OzC user,
        string url,
        IReadOnlyCollection<string> events)
    {
        OzPowerApiWebhook? existing =
            user.PowerHost.GetPower<OzPowerApiWebhook>();

        // A power that exists but has a blank URL does not count as configured, so POST installs
        // without a conflict.
        if (existing is not null && !string.IsNullOrWhiteSpace(existing.Conf_ApiWebhook.Url))
        {
            throw OzHttpApiV2Exception.Conflict(
                "A webhook is already configured for this user account.",
                $"User '{user.Name}' already has an active webhook subscription. " +
                "Use PUT to replace it or DELETE to remove it.");
        }

        OzPowerApiWebhook power = CreateConfiguredPower(url, events);

        user.PowerHost.InstallPower(typeof(OzPowerApiWebhook), [power]);

        return BuildResponse(power, statusCode: 201);
    }

    // -------------------------------------------------------------------------
    // PUT — create if not exists, otherwise replace
    // -------------------------------------------------------------------------

    private static OzHttpApiV2EndpointResult HandlePut(
        OzC user,
        string url,
        IReadOnlyCollection<string> events)
    {
        OzPowerApiWebhook? existing =
            user.PowerHost.GetPower<OzPowerApiWebhook>();

        // An existing power with a blank URL is treated as no webhook, so PUT reports 201
        // (created) rather than 200 (replaced).
        bool wasCreated =
            existing is null
            || string.IsNullOrWhiteSpace(existing.Conf_ApiWebhook.Url);

        // The old power is uninstalled before the new one is installed. Its secret is not carried
        // over, so every PUT issues a new secret.
        if (existing is not null)
        {
            user.PowerHost.UninstallPower(typeof(OzPowerApiWebhook));
        }

        OzPowerApiWebhook power = CreateConfiguredPower(url, events);

        user.PowerHost.InstallPower(typeof(OzPowerApiWebhook), [power]);

        int statusCode = wasCreated ? 201 : 200;

        return BuildResponse(power, statusCode);
    }

    // -------------------------------------------------------------------------
    // Shared helpers
    // -------------------------------------------------------------------------

    private static OzPowerApiWebhook CreateConfiguredPower(
        string url,
        IReadOnlyCollection<string> events)
    {
        var power = new OzPowerApiWebhook();
        var conf = power.Conf_ApiWebhook;

        conf.Url = url.Trim();
        // Events are stored as one string joined with ", ", e.g. ["a","b"] becomes "a, b";
        // responses list them through GetEventList.
        conf.Events = string.Join(", ", events);
        // The secret is "whsec_" followed by a 32-character random string. It is returned by
        // create and replace responses, while the GET endpoint sends null instead.
        conf.Secret = "whsec_" + CyneTraStrings.RandomString(32, false);

        return power;
    }

    private static OzHttpApiV2EndpointResult BuildResponse(
        OzPowerApiWebhook power,
        int statusCode)
    {
        OzConf_ApiWebhook conf = power.Conf_ApiWebhook;

        var payload = new OzWebhookResponse(
            conf.ID,
            conf.Url,
            conf.GetEventList(),
            conf.Secret);

        // Only 201 responses carry a Location header pointing at the webhook resource; 200
        // responses send no extra headers.
        Dictionary<string, string>? headers = statusCode == 201
            ? new Dictionary<string, string>(1)
                { ["Location"] = "/api/v2/webhook" }
            : null;

        return new OzHttpApiV2EndpointResult(
            StatusCode: statusCode,
            JsonBody: OzHttpApiV2Json.Serialize(payload),
            Headers: headers);
    }
}
