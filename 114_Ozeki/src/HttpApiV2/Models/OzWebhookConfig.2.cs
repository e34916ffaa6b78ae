/*
 * Pairs an optional webhook address with an optional notify flag; both are nullable.
 */
namespace Ozeki.HttpApiV2.Models;

public sealed record OzWebhookConfig(string? Url, bool? Notify);
