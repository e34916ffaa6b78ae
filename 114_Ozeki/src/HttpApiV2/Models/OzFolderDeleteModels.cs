/*
 * Records for a batch message delete: the request lists message ids, and each result item pairs an
 * id with a success flag and optional error detail.
 */
using System.Collections.Generic;

namespace Ozeki.HttpApiV2.Models;

public sealed record OzBatchDeleteRequest(
    IReadOnlyList<string> MessageIds
);

public sealed record OzBatchDeleteResultItem(
    string MessageId,
    bool Success,
    OzApiErrorDetail? Error
);

public sealed record OzBatchDeleteResponse(
    IReadOnlyList<OzBatchDeleteResultItem> Results
);
