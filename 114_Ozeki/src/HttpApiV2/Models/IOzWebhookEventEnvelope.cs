/*
 * Read-only contract giving a webhook event's id, offset-aware time, type and user.
 */
using System;

namespace Ozeki.HttpApiV2.Models
{
    public interface IOzWebhookEventEnvelope
    {
        string EventId { get; }
        DateTimeOffset Time { get; }
        string Type { get; }
        string User { get; }
    }
}
