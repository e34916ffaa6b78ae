/*
 * Error response body with a single detail record holding the code, description, action and
 * timestamp, nested under Error.
 */
using System;

namespace Ozeki.HttpApiV2.Models
{
    public sealed record OzApiErrorResponse(
        OzApiErrorDetail Error);

    public sealed record OzApiErrorDetail(
        Int32 Code,
        String Description,
        String Action,
        DateTimeOffset Timestamp);
}
