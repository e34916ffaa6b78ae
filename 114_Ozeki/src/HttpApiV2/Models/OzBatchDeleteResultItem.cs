/*
 * One message's delete outcome: its id, a success flag and optional error detail.
 */
namespace Ozeki.HttpApiV2.Models;

public sealed record OzBatchDeleteResultItem (
    string MessageId,
    bool Success,
    OzApiErrorDetail? Error);
