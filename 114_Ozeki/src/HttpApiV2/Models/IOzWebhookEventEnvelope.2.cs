using System;
using Newtonsoft.Json;

namespace Ozeki.HttpApiV2.Models;

/// <summary>
/// Default event envelope used for HTTP API events.
/// Concrete events carry their data separately.
/// </summary>
public interface IOzWebhookEventEnvelope
{
    /// <summary>
    /// RFC 3339 time stamp for when the event was emitted.
    /// </summary>
    DateTimeOffset Time { get; }

    /// <summary>
    /// Optional unique identifier for idempotent receiver-side handling.
    /// </summary>
    string EventId { get; }

    /// <summary>
    /// Event type, for example <c>message.received</c>.
    /// </summary>
    string Type { get; }

    /// <summary>
    /// Username of the user that owns or generated the event, when applicable.
    /// </summary>
    string User { get; }
}
