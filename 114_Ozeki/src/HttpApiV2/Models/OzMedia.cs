/*
 * Describes stored media. The metadata has an optional creation time, and its expiry is derived
 * from that time plus a validity period the caller passes in. The listing item carries fixed
 * creation and expiry times.
 */
using System;

namespace Ozeki.HttpApiV2.Models
{
    public sealed record OzMediaMetadata(
        String MediaId,
        String OwnerConnectionId,
        String FileName,
        String DisplayFileName,
        String ContentType,
        DateTimeOffset? CreatedAt)
    {
        /// <summary>
        /// Returns null when CreatedAt is missing. For example, media created at 10:00 with a
        /// 30-minute validity expires at 10:30.
        /// </summary>
        public DateTimeOffset? CalculateExpiresAt(TimeSpan validityTime)
            => CreatedAt is not DateTimeOffset createdAt
                ? null
                : createdAt.Add(validityTime);

        /// <summary>
        /// Media with no CreatedAt never counts as expired, and a now equal to the expiry instant
        /// still counts as valid.
        /// </summary>
        public Boolean IsExpired(
            DateTimeOffset now,
            TimeSpan validityTime)
            => CalculateExpiresAt(validityTime) is DateTimeOffset expiresAt
               && now > expiresAt;
    }

    public sealed record OzMediaItem(
        String MediaId,
        String Url,
        String FileName,
        Int64 ContentLength,
        String ContentType,
        DateTimeOffset CreatedAt,
        DateTimeOffset ExpiresAt);
}
