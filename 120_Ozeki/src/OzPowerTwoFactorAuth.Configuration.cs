/*
 * Keeps the user's two-factor provider records (authenticator, phone number, email) in one
 * configuration object that is cached in memory and saved to a per-owner file encrypted with AES.
 * The AES key is created on first need. It is encrypted with the user's RSA public key from the
 * password power and stored as base64 in the host's PowerData, so reading it back needs the
 * private key. The record readers and writers take _configurationLock and reach the cache through
 * _configuration, which loads it on first use. ReplaceTokenProviderRecord reloads from disk before
 * changing a record and saves afterwards. A password-based overload reads the file without
 * touching the cache.
 */
namespace Ozeki;

public partial class OzPowerTwoFactorAuth
{
	/// <summary>
	/// Set when loading failed and an empty configuration stands in for the real one; while it is
	/// set, every access through _configuration tries to load again instead of reusing the cache.
	/// </summary>
	private bool _configurationIsFallback;

	private OzTwoFactorConfiguration _configuration
	{
		get
		{
			EnsureConfigurationLoaded();
			return _configurationUnsafe!;
		}
	}

	/// <summary>
	/// Lists the providers that have a stored record, always in the order Authenticator,
	/// PhoneNumber, Email; e.g. with only Email and Authenticator set it gives [Authenticator,
	/// Email]. It returns an empty array when nothing is configured, including when loading failed
	/// and the fallback is in use.
	/// </summary>
	public OzTwoFactorProviderType[] GetConfiguredProviders()
	{
		lock (_configurationLock)
		{
			var types = new List<OzTwoFactorProviderType>(3);
			if (_configuration.Authenticator != null)
			{
				types.Add(OzTwoFactorProviderType.Authenticator);
			}

			if (_configuration.PhoneNumber != null)
			{
				types.Add(OzTwoFactorProviderType.PhoneNumber);
			}

			if (_configuration.Email != null)
			{
				types.Add(OzTwoFactorProviderType.Email);
			}

			return [.. types];
		}
	}

	/// <summary>
	/// Returns false both when the provider has no record and when its record is not a T, e.g. when
	/// the phone number record is requested as an authenticator record type.
	/// </summary>
	public bool TryGetTokenProviderRecord<T>(OzTwoFactorProviderType type, out T? record)
		where T : OzTwoFactorTokenProviderRecord
	{
		lock (_configurationLock)
		{
			OzTwoFactorTokenProviderRecord? providerRecord = type switch
			{
				OzTwoFactorProviderType.Authenticator => _configuration.Authenticator,
				OzTwoFactorProviderType.PhoneNumber => _configuration.PhoneNumber,
				OzTwoFactorProviderType.Email => _configuration.Email,
				_ => null
			};

			if (providerRecord is T typedRecord)
			{
				record = typedRecord;
				return true;
			}
		}

		record = default;
		return false;
	}

	/// <summary>
	/// Checks run in this order: null record, mismatched Type, unsupported connection (the owner
	/// must be an OzUser whose host has the password power), failed reload, wrong concrete class.
	/// Each of these failures returns false with a message before anything is saved.
	/// </summary>
	public bool ReplaceTokenProviderRecord(OzTwoFactorProviderType type, OzTwoFactorTokenProviderRecord record, out string errorMessage)
	{
		errorMessage = string.Empty;
		if (record == null)
		{
			errorMessage = "The provided record cannot be null.";
			return false;
		}
		if(record.Type != type)
		{
			errorMessage = "The provided record's Type must match the 'type' parameter.";
			return false;
		}

		if (Owner == null || Owner is not OzUser || PowerHost.HasPower<OzPowerPassword>() == false)
		{
			errorMessage = "2FA is not configurable for this connection.";
			return false;
		}

		lock (_configurationLock)
		{
			// Reloading first applies the change to what is on disk now; when the file can't be
			// read it stops here, so an empty fallback configuration is not written over the file
			// by this call.
			if (!TryReloadConfiguration(out errorMessage))
			{
				return false;
			}

			switch (type)
			{
				case OzTwoFactorProviderType.Authenticator:
					if (record is not OzTwoFactorTokenProviderRecordAuthenticator auth)
					{
						errorMessage = "Record is not of expected concrete type 'OzTwoFactorTokenProviderRecordAuthenticator'.";
						return false;
					}
					_configuration.Authenticator = auth;
					break;

				case OzTwoFactorProviderType.PhoneNumber:
					if (record is not OzTwoFactorTokenProviderRecordPhoneNumber sms)
					{
						errorMessage = "Record is not of expected concrete type 'OzTwoFactorTokenProviderRecordPhoneNumber'.";
						return false;
					}
					_configuration.PhoneNumber = sms;
					break;

				case OzTwoFactorProviderType.Email:
					if (record is not OzTwoFactorTokenProviderRecordEmail email)
					{
						errorMessage = "Record is not of expected concrete type 'OzTwoFactorTokenProviderRecordEmail'.";
						return false;
					}
					_configuration.Email = email;
					break;

				default:
					errorMessage = $"Unsupported provider type: {type}";
					return false;
			}

			// The in-memory record has already been replaced at this point, so it stays changed
			// even when this save fails and false is returned.
			return TrySaveConfiguration(out errorMessage);
		}
	}

	/// <summary>
	/// Unknown types change nothing but still trigger a save. The save result is discarded, so
	/// callers can't tell whether the removal reached disk.
	/// </summary>
	public void RemoveTokenProviderRecord(OzTwoFactorProviderType type)
	{
		lock (_configurationLock)
		{
			switch (type)
			{
				case OzTwoFactorProviderType.Authenticator:
					_configuration.Authenticator = null;
					break;

				case OzTwoFactorProviderType.PhoneNumber:
					_configuration.PhoneNumber = null;
					break;

				case OzTwoFactorProviderType.Email:
					_configuration.Email = null;
					break;
			}

			TrySaveConfiguration(out _);
		}
	}

	/// <summary>
	/// Should only be called with the locks available (<see cref="lock"/> & <see cref="_configurationLock"/>).
	/// </summary>
	private void EnsureConfigurationLoaded()
	{
		// Unlocked fast path: once a real load has succeeded, no lock or disk access is needed.
		// The check is repeated under the lock because another thread may have loaded in the
		// meantime; C# locks are reentrant, so callers that already hold _configurationLock can
		// enter again.
		if (_configurationUnsafe != null && !_configurationIsFallback)
		{
			return;
		}
			
		lock (_configurationLock)
		{
			if (_configurationUnsafe != null && !_configurationIsFallback)
			{
				return;
			}
			if (!TryReloadConfiguration(out _))
			{
				// ??= keeps an instance that is already held, so a failed retry after a fallback
				// keeps the same empty object instead of replacing it.
				_configurationUnsafe ??= new OzTwoFactorConfiguration();
				_configurationIsFallback = true;
			}
		}
	}

	/// <summary>
	/// Returns whether the save was successful, and outs a reason if it failed.
	/// </summary>
	public bool TrySaveConfiguration(out string? errorMessage)
	{
		try
		{
			// Steps are path, key, serialize, encrypt, write; any failure ends in the catch, which
			// logs it and passes its message out.
			string dataPath = GetConfigurationPathOrThrow();
			// When PowerData has no key, this generates and persists one, so the first save also
			// creates the key.
			byte[] aesKey = GetOrGenerateAesKeyOrThrow();
			byte[] unencryptedData = OzSerialize.SerializeToBytes(_configurationUnsafe);
			byte[] data = OzAES.EncryptBytesToBytes(unencryptedData, aesKey);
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
	/// Should only be called with the locks available (<see cref="lock"/> & <see cref="_configurationLock"/>).
	/// </summary>
	private bool TryReloadConfiguration(out string errorMessage)
	{
		try
		{
			// A missing file counts as success and yields an empty configuration that clears the
			// fallback flag. On failure the cache and the flag stay as they were.
			byte[] aesKey = GetOrGenerateAesKeyOrThrow();
			if (!TryLoadConfiguration(aesKey, out var conf, out errorMessage))
			{
				throw new Exception(errorMessage);
			}

			_configurationUnsafe = conf!;
			_configurationIsFallback = false;
			return true;
		}
		catch (Exception ex)
		{
			OzLogger.Log(Owner.M.LogSource, LogLevel.Error, "Failed to reload 2FA configuration: " + ex.Message);
			errorMessage = ex.Message;
			return false;
		}
	}

	/// <summary>
	/// Should only be called with the locks available (<see cref="lock"/> & <see cref="_configurationLock"/>).
	/// </summary>
	private bool TryLoadConfiguration(byte[] aesKey,out OzTwoFactorConfiguration? conf, out string errorMessage)
	{
		try
		{
			string dataPath = GetConfigurationPathOrThrow();
			// No file yet means no provider has been configured, so an empty object is returned as
			// a success.
			if (!ZenbeNex.FileExists(dataPath))
			{
				conf = new OzTwoFactorConfiguration();
				errorMessage = null;
				return true;
			}
			if (!ZenbeNex.ReadFile(dataPath, out var encryptedData, out var errMsg))
			{
				throw new Exception(errMsg);
			}
			byte[] unencryptedData = OzAES.DecryptBytesToBytes(encryptedData, aesKey);
			// A null result from decryption is treated as a wrong key or damaged file and turned
			// into an exception, like every other failure here. The catch turns it into false with
			// conf set to null.
			if (unencryptedData == null)
			{
				throw new Exception("Failed to decrypt data: The provided AES key is invalid or the encrypted data is corrupted.");
			}
				
			if (!OzSerialize.DeserializeFromBytes(
				typeof(OzTwoFactorConfiguration), unencryptedData, out var confObj, out errMsg))
			{
				throw new Exception(errMsg);
			}
			conf = (OzTwoFactorConfiguration)confObj;
			errorMessage = null;
			return true;
		}
		catch (Exception ex)
		{
			conf = null;
			errorMessage = ex.Message;
			return false;
		}
	}


	public void RemoveConfiguration()
	{
		try
		{
			// Deletes the file and then reloads, so the cache becomes an empty configuration when
			// the key can still be obtained. Every exception is swallowed, and the stored key in
			// PowerData is kept.
			ZenbeNex.DeleteFile(GetConfigurationPathOrThrow());
			TryReloadConfiguration(out _);
		}
		catch (Exception)
		{
		}
	}


	private byte[] GetOrGenerateAesKeyOrThrow()
	{
		// With no stored key, one is generated now. Otherwise the stored key is decrypted with the
		// private key held by the password power, which can be unavailable until the user logs in
		// again.
		if(!PowerHost.PowerData.ContainsKey(PowerDataKeyAesKeyEncryptedB64))
		{
			return GenerateAesKeyOrThrow();
		}

		var passwordPower = PowerHost.GetPower<OzPowerPassword>();
		if (passwordPower == null)
		{
			throw new InvalidOperationException("Failed to retrieve 2FA AES key: Required password power component is missing.");
		}

		var privateKey = passwordPower.PrivateKey;
		if (privateKey == null)
		{
			throw new InvalidOperationException("Failed to retrieve 2FA AES key: User private key is unavailable. Please log in again.");
		}

		return GetAesKeyOrThrow(privateKey);
	}

	/// <summary>
	/// Should only be called with the locks available (<see cref="lock"/> & <see cref="_configurationLock"/>).
	/// </summary>
	private byte[] GetAesKeyOrThrow(OzRSAKeys privateKey)
	{
		// Reads the base64 text written by GenerateAesKeyOrThrow and decrypts it with the given
		// RSA private key; it throws when the entry is absent.
		if(!PowerHost.PowerData.TryGetValue(PowerDataKeyAesKeyEncryptedB64, out var encodedB64))
		{
			throw new InvalidOperationException("Failed to retrieve 2FA AES key.");
		}

		return OzFeatureEncryption.Decrypt(
			OzAES.ParseSymmetricKeyString(encodedB64), privateKey, false, true);
	}

	/// <summary>
	/// Should only be called with the lock available (<see cref="_configurationLock"/>).
	/// </summary>
	private byte[] GenerateAesKeyOrThrow()
	{
		var passwordPower = PowerHost.GetPower<OzPowerPassword>();
		if (passwordPower == null)
		{
			throw new InvalidOperationException("Failed to generate 2FA AES key: Required password power component is missing.");
		}

		if(string.IsNullOrEmpty(passwordPower.PasswordHash))
		{
			throw new InvalidOperationException("Failed to generate 2FA AES key: User password has not been configured.");
		}

		var privateKey = passwordPower.PrivateKey;
		if (privateKey == null)
		{
			throw new InvalidOperationException("Failed to generate 2FA AES key: User private key is unavailable. Please log in again.");
		}

		// A 32-byte key is created only after a password and a private key are confirmed. Only its
		// RSA-encrypted copy is stored as base64, and PowerData is saved right away so the key is
		// persisted before any file is encrypted with it.
		byte[] aesKey = OzAES.GenerateSymmetricKey(32);
		byte[] aesKeyEncrypted = OzFeatureEncryption.Encrypt(aesKey, privateKey.PublicKey, false, true);
		PowerHost.PowerData[PowerDataKeyAesKeyEncryptedB64] = Convert.ToBase64String(aesKeyEncrypted);
		PowerHost.SavePowerData();
		return aesKey;
	}

	private string GetConfigurationPathOrThrow()
	{
		return GetPathOrThrow("PowerData2FA.bin");
	}

	public bool TryGetTokenProviderRecord<T>(string password, OzTwoFactorProviderType type, out T? record)
		where T : OzTwoFactorTokenProviderRecord
	{
		record = default;
		try
		{
			// Uses the password to unlock the RSA private key itself, so this works without the
			// in-memory key. It never generates a key, and it neither takes the lock nor reads or
			// changes the cache. Any failure, thrown or not, returns false with record left null.
			if (!PowerHost.PowerData.ContainsKey(PowerDataKeyAesKeyEncryptedB64))
			{
				return false;
			}

			var passwordPower = PowerHost.GetPower<OzPowerPassword>();
			if (passwordPower == null)
			{
				return false;
			}
			if(!passwordPower.TryGetRsaPrivateKey(password, out var privKey, out var internalErrorMessage))
			{
				return false;
			}

			byte[] aesKey = GetAesKeyOrThrow(privKey);
			if(!TryLoadConfiguration(aesKey, out var conf, out internalErrorMessage))
			{
				return false;
			}

			OzTwoFactorTokenProviderRecord? providerRecord = type switch
			{
				OzTwoFactorProviderType.Authenticator => conf.Authenticator,
				OzTwoFactorProviderType.PhoneNumber => conf.PhoneNumber,
				OzTwoFactorProviderType.Email => conf.Email,
				_ => null
			};

			if (providerRecord is T typedRecord)
			{
				record = typedRecord;
				return true;
			}

			record = default;
			return false;
		}
		catch (Exception)
		{
			return false;
		}
	}
}
