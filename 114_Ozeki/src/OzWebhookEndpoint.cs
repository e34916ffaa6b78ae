using System.Net;
using Ozeki.HttpApiV2.Models;

namespace Ozeki
{
	/// <summary>
	/// Handles POST and PUT /api/v2/webhook - registers or replaces the webhook subscription of the authenticated user.
	/// </summary>
	public sealed class OzConfigureWebhookEndpoint : IOzHttpApiV2Endpoint
	{
		/// <inheritdoc />
		public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			OzC user = context.User ?? throw OzHttpApiV2Exception.Unauthorized("User context is not available.");

			// The validator supplies the URL and event list that both POST and PUT install.
			OzConfigureWebhookRequest request = OzHttpApiV2Json.Deserialize<OzConfigureWebhookRequest>(context.RawBody);
			(string url, IReadOnlyList<string> events) = OzWebhookRequestValidator.Validate(request);

			// PUT performs an idempotent "set" regardless of existing subscription, so it must
			// distinguish Created (none previously configured) from Updated (replacing one).
			if (context.HttpMethod == "PUT")
				return HandlePut(user, url, events);

			// Any method other than an exact "PUT" takes the create-only path.
			return HandlePost(user, url, events);
		}

		/// <summary>
		/// Configures a brand new webhook subscription. A clean 409 Conflict is returned if the user already has one configured.
		/// </summary>
		static OzHttpApiV2EndpointResult HandlePost(OzC user, string url, IReadOnlyCollection<string> events)
		{
			OzPowerApiWebhook? existing = user.PowerHost.GetPower<OzPowerApiWebhook>();
			// An installed power with a blank URL counts as unconfigured, so POST may install over
			// it.
			if (existing != null && !string.IsNullOrWhiteSpace(existing.Conf_ApiWebhook.Url))
			{
				throw OzHttpApiV2Exception.Conflict(
					"A webhook is already configured for this user account.",
					$"User '{user.Name}' already has an active webhook subscription. Use PUT to replace it or DELETE to remove it.");
			}

			OzPowerApiWebhook power = CreateConfiguredPower(url, events);
			// The power is installed before the response is built, so the response shows the
			// stored configuration.
			user.PowerHost.InstallPower(typeof(OzPowerApiWebhook), new List<OzPower> { power });
			return BuildResponse(power, (int)HttpStatusCode.Created);
		}

		/// <summary>
		/// Replaces any existing webhook subscription. Returns 201 Created when none existed and 200 OK when an existing one was overwritten.
		/// </summary>
		static OzHttpApiV2EndpointResult HandlePut(OzC user, string url, IReadOnlyCollection<string> events)
		{
			OzPowerApiWebhook? existing = user.PowerHost.GetPower<OzPowerApiWebhook>();
			// Decided before uninstalling. A power with a blank URL also counts as created, so the
			// response is 201.
			bool wasCreated = existing == null || string.IsNullOrWhiteSpace(existing.Conf_ApiWebhook.Url);

			if (existing != null)
				user.PowerHost.UninstallPower(typeof(OzPowerApiWebhook));

			OzPowerApiWebhook power = CreateConfiguredPower(url, events);
			user.PowerHost.InstallPower(typeof(OzPowerApiWebhook), new List<OzPower> { power });
			int statusCode = wasCreated ? (int)HttpStatusCode.Created : (int)HttpStatusCode.OK;
			return BuildResponse(power, statusCode);
		}

		/// <summary>
		/// Builds a fresh, un-installed power instance carrying the validated webhook configuration.
		/// </summary>
		private static OzPowerApiWebhook CreateConfiguredPower(string url, IReadOnlyCollection<string> events)
		{
			var power = new OzPowerApiWebhook();
			var config = power.Conf_ApiWebhook;
			// Events are stored as one joined string, e.g. ["a", "b"] -> "a, b".
			config.Url = url.Trim();
			config.Events = string.Join(", ", events);
			// Every POST and PUT makes a new secret, so a PUT rotates it. Only this response
			// returns it; GET never does.
			config.Secret = "whsec_" + CyneTraStrings.RandomString(32, false);
			return power;
		}

		/// <summary>
		/// Maps an installed subscription power to the response model.
		/// The Location header is only included when a new subscription was created (statusCode 201).
		/// </summary>
		private static OzHttpApiV2EndpointResult BuildResponse(OzPowerApiWebhook power, int statusCode)
		{
			OzConf_ApiWebhook config = power.Conf_ApiWebhook;
			var responseModel = new OzWebhookResponse(
				id: config.ID,
				url: config.Url,
				events: config.GetEventList(),
				secret: config.Secret
			);

			Dictionary<string, string>? headers = null;
			// Location is sent only on 201; replacing an existing subscription returns 200 without
			// it.
			if (statusCode == (int)HttpStatusCode.Created)
			{
				headers = new Dictionary<string, string>(1)
				{
					["Location"] = "/api/v2/webhook"
				};
			}

			return new OzHttpApiV2EndpointResult(
				statusCode: statusCode,
				body: OzHttpApiV2Json.Serialize(responseModel),
				headers: headers
			);
		}
	}

	/// <summary>
	/// Handles DELETE /api/v2/webhook - removes the webhook subscription of the authenticated user.
	/// </summary>
	public sealed class OzDeleteWebhookEndpoint : IOzHttpApiV2Endpoint
	{
		/// <inheritdoc />
		public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			OzC user = context.User ?? throw OzHttpApiV2Exception.Unauthorized("User context is not available.");

			// Ensure the webhook subscription exists before trying to uninstall
			OzHttpApiV2WebhookPower.Resolve(context);

			// Uninstall the power
			user.PowerHost.UninstallPower(typeof(OzPowerApiWebhook));

			// 204 with no body on successful removal.
			return new OzHttpApiV2EndpointResult(
				statusCode: 204,
				body: null,
				headers: null
			);
		}
	}

	/// <summary>
	/// Handles GET /api/v2/webhook - retrieves the configured webhook subscription of the authenticated user.
	/// </summary>
	public sealed class OzGetWebhookEndpoint : IOzHttpApiV2Endpoint
	{
		/// <inheritdoc />
		public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			OzPowerApiWebhook power = OzHttpApiV2WebhookPower.Resolve(context);
			OzConf_ApiWebhook config = power.Conf_ApiWebhook;

			var responseModel = new OzWebhookResponse(
				id: config.ID,
				url: config.Url,
				events: config.GetEventList(),
				secret: null // Do NOT return shared secret in read endpoints
			);

			return new OzHttpApiV2EndpointResult(
				statusCode: 200,
				body: OzHttpApiV2Json.Serialize(responseModel),
				headers: null
			);
		}
	}
}
