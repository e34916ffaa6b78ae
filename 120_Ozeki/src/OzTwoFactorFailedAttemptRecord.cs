/*
 * Immutable serializable entry for one failed two-factor attempt, where only the UTC timestamp is
 * required.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki;

[DataContract(Name = "OzTwoFactorFailedAttemptRecord", Namespace = "Ozeki")]
public sealed record OzTwoFactorFailedAttemptRecord {
	[DataMember]
	public required DateTime TimestampUtc { get; init; }

	[DataMember]
	public string? IpAddress { get; init; }

	[DataMember]
	public string? UserAgent { get; init; }
}
