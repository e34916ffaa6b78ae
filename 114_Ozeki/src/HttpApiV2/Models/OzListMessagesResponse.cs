/*
 * Pairs a read-only page of message records with pagination metadata: limit, offset and total,
 * held as integers in a value-type struct.
 */
using System.Collections.Generic;

namespace Ozeki.HttpApiV2.Models;

public readonly record struct OzPaginationMetadata(
    int Limit,
    int Offset,
    int Total
);

public sealed record OzListMessagesResponse(
    IReadOnlyList<OzMessageResponse> Messages,
    OzPaginationMetadata Pagination
);
