/*
 * Wraps a read-only list of per-message outcomes from a batch delete.
 */
using System.Collections.Generic;

namespace Ozeki.HttpApiV2.Models;

public sealed record OzBatchDeleteResponse
(
    IReadOnlyList<OzBatchDeleteResultItem> Results
);
