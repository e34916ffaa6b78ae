#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Ozeki;

/// <summary>
/// Server-side store for pending OTP challenges.
///
/// Challenges expire after ChallengeExpiry and are cleaned up by a background
/// timer that only runs while the store is non-empty.
/// </summary>
public class OzTwoFactorChallengeStore : IDisposable
{
	/// <summary>
	/// Primary map from challengeId to challenge. Removal from here is the single point that
	/// decides whether a challenge counts as consumed.
	/// </summary>
	private readonly ConcurrentDictionary<string, OzTwoFactorChallenge> _store = new();
	
	/// <summary>
	/// Secondary index: connectionUid -> challengeId.
	/// Allows fast lookup of any active challenge for a given connection
	/// without a full store scan. Kept in sync with _store on every
	/// Create, Consume, and cleanup path.
	/// </summary>
	private readonly ConcurrentDictionary<string, string> _connectionIndex = new();
	/// <summary>
	/// Null whenever no timer is running. It is created lazily by Create and dropped once a cleanup
	/// pass leaves the store empty.
	/// </summary>
	private Timer? _cleanupTimer;
	private readonly object _timerLock = new();
	/// <summary>
	/// A challenge made at 12:00:00 expires at 12:05:00. With the two-minute sweep it may linger in
	/// memory until about 12:06, but Get refuses it after 12:05.
	/// </summary>
	private static readonly TimeSpan ChallengeExpiry = TimeSpan.FromMinutes(5);
	private static readonly TimeSpan CleanUpInterval = TimeSpan.FromMinutes(2);

	public OzTwoFactorChallenge Create(string uid, OzTwoFactorProviderType providerType)
	{
		// A second Create for the same uid overwrites the index entry. The older challenge stays
		// in _store until it expires or is consumed by id.
		var challenge = new OzTwoFactorChallenge
		{
			ChallengeId  = Guid.NewGuid().ToString("N"),
			ConnectionId = uid,
			ProviderType = providerType,
			ExpiresAt    = DateTime.UtcNow.Add(ChallengeExpiry),
		};

		_store[challenge.ChallengeId] = challenge;
		_connectionIndex[uid]         = challenge.ChallengeId;
		// Runs after the insert so that a sweep seeing the new entry keeps the timer alive.
		EnsureTimerRunning();
		return challenge;
	}

	/// <summary>
	/// Retrieves a challenge without consuming it.
	/// Returns null if not found or already expired.
	/// </summary>
	public OzTwoFactorChallenge? Get(string challengeId)
	{
		if (!_store.TryGetValue(challengeId, out var challenge))
			return null;

		// Expiry is checked lazily on read, so a challenge the timer has not yet swept is still
		// rejected once past ExpiresAt.
		if (challenge.ExpiresAt < OzDateTime.UtcNow)
		{
			_store.TryRemove(challengeId, out _);
			_connectionIndex.TryRemove(new KeyValuePair<string, string>(challenge.ConnectionId, challengeId));
			return null;
		}

		return challenge;
	}

	/// <summary>
	/// Atomically removes the challenge and returns true if it existed.
	/// Returns false if not found (already consumed or expired).
	/// </summary>
	public bool Consume(string challengeId)
	{
		// TryRemove lets only one concurrent caller win for a given id, so a challenge can be
		// consumed at most once.
		if (!_store.TryRemove(challengeId, out var challenge))
			return false;

		_connectionIndex.TryRemove(new KeyValuePair<string, string>(challenge.ConnectionId, challengeId));

		return true;
	}

	public bool ConsumeByUid(string uid)
	{
		if (!_connectionIndex.TryRemove(uid, out var challengeId))
			return false;

		if (!_store.TryRemove(challengeId, out _))
			return false;

		return true;
	}

	private void EnsureTimerRunning()
	{
		// Double-checked locking. The unlocked check skips the lock on the common path, and the
		// locked check stops two threads from both creating a timer.
		if (_cleanupTimer is not null) return;
		lock (_timerLock)
		{
			if (_cleanupTimer is not null) return;
			_cleanupTimer ??= new Timer(Cleanup, null, CleanUpInterval, CleanUpInterval);
		}
	}

	private void Cleanup(object? state)
	{
		var now = DateTime.UtcNow;
		foreach (var (id, challenge) in _store)
		{
			if (challenge.ExpiresAt < now)
			{
				_store.TryRemove(id, out _);
				_connectionIndex.TryRemove(new KeyValuePair<string, string>(challenge.ConnectionId, id));
			}
		}

		lock (_timerLock)
		{
			// Re-checked under _timerLock so emptiness is judged consistently with timer state. A
			// Create that races between the sweep and this check still restarts the timer through
			// EnsureTimerRunning.
			if (_store.IsEmpty)
				StopTimer();
		}
	}

	private void StopTimer()
	{
		lock (_timerLock)
		{
			_cleanupTimer?.Dispose();
			_cleanupTimer = null;
		}
	}

	public void Dispose()
	{
		StopTimer();
		_store.Clear();
		_connectionIndex.Clear();
	}
}
