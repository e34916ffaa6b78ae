/*
 * Core of the two-factor power attached to a connection. It holds the lazily filled configuration
 * and state caches with their locks, and it stores the enabled and localhost-enforcement switches
 * as strings in the host's PowerData. It also offers a static check of whether a connection can
 * use 2FA and builds the per-owner data file paths. Only non-default switch values are written, so
 * a missing entry means the default.
 */
using System.Runtime.Serialization;

namespace Ozeki;

[OzA_NiceTypeName("Two-Factor Authentication", ShortName = "2FA")]
[OzA_Icon("lock-locked.svg")]
[OzA_Description("Manage your two-factor authentication settings and trusted devices to protect your account.")]
[DataContract(Name = "OzPower2FA", Namespace = "Ozeki")]
public partial class OzPowerTwoFactorAuth : OzPowerOfC
{
	public const string PowerDataKeyAesKeyEncryptedB64 = "TwoFactorAuth_AesKeyEncryptedB64";
	public const string PowerDataKeyIsEnabled = "TwoFactorAuth_IsEnabled";
	public const string PowerDataKeyEnforceAuthOnLocalhost = "TwoFactorAuth_EnforceAuthOnLocalhost";

	/// <summary>
	/// Both locks are assigned only in InitLoadedOrCreated, so every member that locks relies on
	/// that call having run.
	/// </summary>
	private OzTwoFactorConfiguration? _configurationUnsafe;
	private object _configurationLock = null!;
	private object _stateLock = null!;
	private OzTwoFactorAuthState? _stateUnsafe;

	protected override void InitLoadedOrCreated(OzCreateAction createAction)
	{
		_configurationLock = new();
		_stateLock = new();

		base.InitLoadedOrCreated(createAction);
	}

	public bool IsEnabled()
	{
		if (!PowerHost.PowerData.TryGetValue(PowerDataKeyIsEnabled, out var enabledStr))
		{
			// Default to true if the setting doesn't exist
			return true;
		}

		// Convert.ToBoolean accepts "True" or "False" in any case and throws FormatException on
		// other text.
		return Convert.ToBoolean(enabledStr);
	}

	public bool IsConfigured()
	{
		try
		{
			// Only checks that the encrypted configuration file exists, not whether it holds any
			// provider; a path error counts as not configured.
			return File.Exists(GetConfigurationPathOrThrow());
		}
		catch (Exception)
		{
			return false;
		}
	}

	public void SetEnabled(bool enabled)
	{
		// if the default, we don't need to store it
		if (enabled)
		{
			// Enabled is the default, so it is stored by removing the entry, while disabling
			// stores "False"; the localhost setting below does the opposite, storing only true.
			PowerHost.PowerData.TryRemove(PowerDataKeyIsEnabled, out _);
		}
		else
		{
			PowerHost.PowerData[PowerDataKeyIsEnabled] = Convert.ToString(enabled);
		}
		PowerHost.SavePowerData();
	}

	public bool IsEnforceAuthOnLocalhost()
	{
		if (!PowerHost.PowerData.TryGetValue(PowerDataKeyEnforceAuthOnLocalhost, out var enforceStr))
		{
			return false;
		}

		return Convert.ToBoolean(enforceStr);
	}

	public void SetEnforceAuthOnLocalhost(bool enforce)
	{
		// if the default, we don't need to store it
		if (enforce)
		{
			PowerHost.PowerData[PowerDataKeyEnforceAuthOnLocalhost] = Convert.ToString(enforce);
		}
		else
		{
			PowerHost.PowerData.TryRemove(PowerDataKeyEnforceAuthOnLocalhost, out _);
		}
		PowerHost.SavePowerData();
	}

	/// <summary>
	/// Each check must pass in turn: a non-empty id, a connection with that id, of type OzUser,
	/// with the password power, and with a non-empty password hash, which GenerateAesKeyOrThrow
	/// also requires.
	/// </summary>
	public static bool IsConnectionSupported(string? id)
	{
		if (string.IsNullOrEmpty(id))
		{
			return false;
		}

		if (!OzConnectionManager.Instance.ContainsKey(id))
		{
			return false;
		}

		var ozU = OzConnectionManager.Instance[id] as OzUser;

		if (ozU == null)
		{
			return false;
		}

		if(!ozU.PowerHost.HasPower<OzPowerPassword>())
		{
			return false;
		}

		var passwordPower = ozU.PowerHost.GetPower<OzPowerPassword>();
		if (passwordPower == null)
		{
			return false;
		}

		if(string.IsNullOrEmpty(passwordPower.PasswordHash))
		{
			return false;
		}
		return true;
	}

	private string GetPathOrThrow(string fileName)
	{
		var mI = Owner;
		if (mI == null || mI.ID == null)
		{
			throw new Exception("");
		}

		// E.g. an owner with ID "u1" gets DataDir/AppData/Powers/(file-name form of its type
		// name)/u1/, with fileName appended below.
		string dataDir = Path.Combine(
			[
				ZenbeNex.DataDir,
				"AppData",
				"Powers",
				CyneTraStrings.ToFileName(mI.EntityDescription.NiceTypeNameFileName),
				CyneTraStrings.ToFileName(mI.ID),
			]);
		return Path.Combine(dataDir, fileName);
	}
}
