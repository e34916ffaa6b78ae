/*
 * Webhook settings holding a required Url and a Notify flag that may be null.
 */
namespace Ozeki.HttpApiV2.Models;

public sealed record OzWebhookConfig(string Url, bool? Notify);
