/*
 * Requests several messages by id, with an optional, nullable View string.
 */
using System.Collections.Generic;

namespace Ozeki.HttpApiV2.Models;

public sealed record OzBatchGetMessagesRequest(
    IReadOnlyList<string> MessageIds,
    string? View
);
