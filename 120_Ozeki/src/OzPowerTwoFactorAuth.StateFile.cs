namespace Ozeki;

public partial class OzPowerTwoFactorAuth
{
	/// <summary>
	/// Lazily loads on first access; falls back to an empty state when loading fails.
	/// </summary>
	private OzTwoFactorAuthState _state
	{
		get
		{
			EnsureStateLoaded();
			return _stateUnsafe!;
		}
	}
	
	/// <summary>
	/// Should only be called with the lock:
	/// <see cref="_stateLock"/> being held.
	/// </summary>
	private void EnsureStateLoaded()
	{
		if (_stateUnsafe != null)
		{
			return;
		}

		lock (_stateLock)
		{
			if (_stateUnsafe != null)
			{
				return;
			}
			if (!TryReloadState(out _))
			{
				_stateUnsafe = new OzTwoFactorAuthState();
			}
		}
	}

	/// <summary>
	/// Returns whether the save was successful, and outs a reason if it failed.
	/// </summary>
	public bool TrySaveState(out string? errorMessage)
	{
		try
		{
			// Pruning happens only on save, so stale tokens and log entries can remain in memory
			// between saves.
			CleanupExpiredRememberDeviceTokensUnsafe();
			CleanupOldFailedAttemptLogEntriesUnsafe();
			string dataPath = GetStatePathOrThrow();
			// Unlike the configuration, the state file is written without encryption.
			byte[] data = OzSerialize.SerializeToBytes(_stateUnsafe!);
			if (!ZenbeNex.WriteFile(dataPath, data, out string ErrorMessage))
			{
				throw new Exception(ErrorMessage);
			}
			errorMessage = null;
			return true;
		}
		catch (Exception ex)
		{
			OzLogger.Log(Owner.M.LogSource, LogLevel.Error, "Failed to save 2FA configuration: " + ex.Message);
			errorMessage = ex.Message;
			return false;
		}
	}

	/// <summary>
	/// Should only be called with the lock:
	/// <see cref="_stateLock"/> being held.
	/// </summary>
	private bool TryReloadState(out string errorMessage)
	{
		try
		{
			string dataPath = GetStatePathOrThrow();
			if (!ZenbeNex.FileExists(dataPath))
			{
				_stateUnsafe = new OzTwoFactorAuthState();
				errorMessage = null;
				return true;
			}
			if (!ZenbeNex.ReadFile(dataPath, out var encryptedData, out var errMsg))
			{
				throw new Exception(errMsg);
			}

			// The data is read without decryption, matching the plain form written by
			// TrySaveState.
			if(!OzSerialize.DeserializeFromBytes(
				typeof(OzTwoFactorAuthState), encryptedData, out var statObj, out errMsg))
			{
				throw new Exception(errMsg);
			}
			_stateUnsafe = (OzTwoFactorAuthState)statObj;
			errorMessage = null;
			return true;
		}
		catch (Exception ex)
		{
			OzLogger.Log(Owner.M.LogSource, LogLevel.Error, "Failed to reload 2FA state: " + ex.Message);
			errorMessage = ex.Message;
			return false;
		}
	}

	private string GetStatePathOrThrow()
	{
		return GetPathOrThrow("PowerData2FAState.bin");
	}
}
