#nullable enable
using System;
using System.Collections.Concurrent;

namespace Ozeki;

/// <summary>
/// Immutable record of one pending challenge. The store keys it by ChallengeId and indexes it by
/// ConnectionId, so each connection holds at most one live challenge at a time.
/// </summary>
public record OzTwoFactorChallenge
{
	/// <summary>
	/// Opaque GUID sent to the client. Maps back to the server-side record.
	/// </summary>
	public required string ChallengeId { get; init; }

	/// <summary>
	/// Connection uid of the authenticated connection.
	/// The 2FA step is bound to this connection for the duration of the challenge.
	/// </summary>
	public required string ConnectionId { get; init; }

	/// <summary>
	/// Which OTP provider should handle this challenge.
	/// Drives both delivery (e.g. SMS vs e-mail vs app) and verification.
	/// </summary>
	public required OzTwoFactorProviderType ProviderType { get; init; }

	/// <summary>
	/// ⚠️ This expiration time is checked by the server, but ideally when asynchronous, 
	/// the client also should set a timer to stop waiting after the same duration.
	/// </summary>
	public required DateTime ExpiresAt { get; init; }
}
