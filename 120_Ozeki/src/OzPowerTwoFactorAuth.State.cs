namespace Ozeki;

public partial class OzPowerTwoFactorAuth
{
	/// <summary>
	/// The number of recent failed login attempts within 
	/// <see cref="FailedAttemptLogLifetime"/>.
	/// </summary>
	public int RecentFailedAttempts
	{
		get
		{
			lock (_stateLock)
			{
				return _state.RecentFailedAttempts;
			}
		}
	}

	/// <summary>
	/// Log of recent failed login attempts within 
	/// <see cref="FailedAttemptLogLifetime"/>.
	/// </summary>
	public List<OzTwoFactorFailedAttemptRecord> GetFailedAttemptLog()
	{
		lock (_stateLock)
		{
			return _state.FailedAttemptLog.ToList();
		}
	}

	public bool IsLockedOut()
	{
		lock (_stateLock)
		{
			// Lockout begins at the 30th failed attempt (MaxFailedAttempts) and lasts until
			// ResetRecentFailedAttempts, since the counter is not reduced when log entries expire.
			return _state.RecentFailedAttempts >= MaxFailedAttempts;
		}
	}

	public static readonly int MaxFailedAttempts = 30;
	public static readonly TimeSpan FailedAttemptLogLifetime = TimeSpan.FromDays(30);
	public static readonly TimeSpan RememberDeviceTokenLifetime = TimeSpan.FromDays(30);

	public void RecordFailedLogin(string ipAddress, string userAgent)
	{
		lock (_stateLock)
		{
			// The counter and the log are kept separately; the log is pruned on save, but the
			// counter is not.
			_state.RecentFailedAttempts++;
			OzTwoFactorFailedAttemptRecord logEntry = new()
			{
				TimestampUtc = OzDateTime.UtcNow,
				IpAddress = ipAddress,
				UserAgent = userAgent
			};
			_state.FailedAttemptLog.Add(logEntry);

			// but it can fail
			TrySaveState(out _);
		}
	}

	public void ResetRecentFailedAttempts()
	{
		lock (_stateLock)
		{
			// Clears only the counter; the failed-attempt log stays until its entries are older
			// than 30 days.
			_state.RecentFailedAttempts = 0;
			TrySaveState(out _);
		}
	}

	/// <summary>
	/// To be called with the lock:
	/// <see cref="_stateLock"/>.
	/// </summary>
	private void CleanupOldFailedAttemptLogEntriesUnsafe()
	{
		if (_state?.FailedAttemptLog == null
			|| _state.FailedAttemptLog.Count == 0)
		{
			return;
		}

		// Entries older than 30 days are dropped, e.g. now minus 30 days is the cutoff and earlier
		// timestamps are removed.
		DateTime cutoffTime = OzDateTime.UtcNow - FailedAttemptLogLifetime;
		_state.FailedAttemptLog.RemoveAll(log => log.TimestampUtc < cutoffTime);
	}

	public List<OzTwoFactorRememberDeviceTokenRecord> GetRememberDeviceTokens()
	{
		lock (_stateLock)
		{
			// Return copies to prevent modification of the internal dictionary via the returned objects
			return [..
				_state.RememberDeviceTokens.Values.Select(
					record => record with { })];
		}
	}

	/// <summary>
	/// Returns a copy of the token record for the specified selector, or null if not found.
	/// </summary>
	public OzTwoFactorRememberDeviceTokenRecord? GetRememberDeviceTokenBySelector(string selector)
	{
		if (string.IsNullOrEmpty(selector))
		{
			return null;
		}

		lock (_stateLock)
		{
			if (_state.RememberDeviceTokens.TryGetValue(selector, out var record))
			{
				return record with { };
			}
		}

		return null;
	}

	/// <summary>
	/// Takes in the validator hash to avoid the full record returned by
	/// <see cref="GetRememberDeviceTokenBySelector(string)"/>.
	/// </summary>
	/// <exception cref="ArgumentNullException"></exception>
	public void SaveRememberDeviceToken(string selector, string validatorHash, string userAgent, string ipAddress)
	{
		// An existing token with the same selector is replaced, and its creation time is reset.
		if (string.IsNullOrEmpty(selector))
		{
			throw new ArgumentNullException(nameof(selector));
		}

		lock (_stateLock)
		{
			var record = new OzTwoFactorRememberDeviceTokenRecord
			{
				Selector = selector,
				ValidatorHash = validatorHash,
				CreatedAtUtc = DateTime.UtcNow,
				UpdatedAtUtc = DateTime.UtcNow,
				LastUserAgent = userAgent,
				LastIpAddress = ipAddress
			};

			_state.RememberDeviceTokens[selector] = record;
			TrySaveState(out _);
		}
	}

	// new validator check auto fails if the selector doesn't exist
	public bool UpdateRememberDeviceToken(string selector, string newValidatorHash, string userAgent, string ipAddress)

	{
		if (string.IsNullOrEmpty(selector))
		{
			return false;
		}

		lock (_stateLock)
		{
			if (!_state.RememberDeviceTokens.TryGetValue(
				selector, out var originalRecord))
			{
				return false;
			}

			// The with expression keeps Selector and CreatedAtUtc while changing the rest, so the
			// record stored in the dictionary is never mutated in place.
			var record = originalRecord with
			{
				ValidatorHash = newValidatorHash,
				UpdatedAtUtc = DateTime.UtcNow,
				LastUserAgent = userAgent,
				LastIpAddress = ipAddress
			};
			
			_state.RememberDeviceTokens[selector] = record;
			TrySaveState(out _);
			return true;
		}
	}

	public void DeleteRememberDeviceToken(string selector)
	{
		if (string.IsNullOrEmpty(selector))
		{
			return;
		}

		lock (_stateLock)
		{
			if (_state.RememberDeviceTokens.Remove(selector))
			{
				TrySaveState(out _);
			}
		}
	}

	/// <summary>
	/// To be called with the lock:
	/// <see cref="_stateLock"/>.
	/// </summary>
	private void CleanupExpiredRememberDeviceTokensUnsafe()
	{
		if (_stateUnsafe == null
			|| _stateUnsafe.RememberDeviceTokens == null)
		{
			return;
		}

		DateTime now = OzDateTime.UtcNow;
		// A token expires 30 days after its last update, not its creation, so every update extends
		// its life.
		var expiredTokenSelectors = _stateUnsafe.RememberDeviceTokens
			.Where(pair => pair.Value.UpdatedAtUtc + RememberDeviceTokenLifetime < now)
			.Select(pair => pair.Key)
			.ToList();
		if (expiredTokenSelectors.Count > 0)
		{
			foreach (var selector in expiredTokenSelectors)
			{
				_stateUnsafe.RememberDeviceTokens.Remove(selector);
			}
		}
	}
}
