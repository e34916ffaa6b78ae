#nullable enable
using OtpNet;
using System;
using System.Collections.Generic;

namespace Ozeki;

/// <summary>
/// Token provider backed by an authenticator app (TOTP, RFC 6238).
///
/// The shared secret is stored in OzPowerTwoFactorAuth as a token provider record
/// keyed by OzTwoFactorProviderType.Authenticator.
///
/// The secret is stored Base32-encoded (RFC 4648), which is the
/// standard encoding used by TOTP libraries and authenticator apps.
/// Decoded to raw bytes only at the moment of code computation.
/// </summary>
public class OzTwoFactorTokenProviderAuthenticator : IOzTwoFactorTokenProvider
{
	// -- IOzTwoFactorTokenProvider ---------------------------------------------

	public OzTwoFactorProviderType Type => OzTwoFactorProviderType.Authenticator;

	private static readonly object _usedStepsLock = new object();
	private static readonly Dictionary<string, long> _lastUsedSteps = new Dictionary<string, long>();

	private static bool TryMarkStepUsed(string secret, long timeStep)
	{
		lock (_usedStepsLock)
		{
			if (_lastUsedSteps.TryGetValue(secret, out long last) && timeStep <= last)
				return false;
			_lastUsedSteps[secret] = timeStep;
			return true;
		}
	}

	/// <summary>
	/// No active token is sent to the user.
	/// The user generates the code in their authenticator app.
	/// Always succeeds if an Authenticator record exists.
	/// </summary>
	public bool GenerateToken(OzC user, string password, string? userProvidedTarget, out string? errorMessage)
	{
		var power = user.PowerHost.GetPower<OzPowerTwoFactorAuth>();
		if (power is null)
		{
			errorMessage = "Two-factor authentication is not available for this account.";
			return false;
		}

		// The password is passed through to the record lookup. A wrong password is reported the
		// same way as a missing setup.
		if (!power.TryGetTokenProviderRecord<OzTwoFactorTokenProviderRecordAuthenticator>(
				password, OzTwoFactorProviderType.Authenticator, out _))
		{
			errorMessage = "Authenticator verification is not set up for this account.";
			return false;
		}

		errorMessage = null;
		return true;
	}

	/// <summary>
	/// Computes the expected TOTP code for the current time window and compares it.
	/// Allows ±1 step of clock skew (±30 s) to accommodate minor device drift.
	/// </summary>
	public bool ValidateToken(OzC user, string password, string token, out string? errorMessage)
	{
		OzPowerTwoFactorAuth? power = user.PowerHost.GetPower<OzPowerTwoFactorAuth>();
		if (power is null)
		{
			errorMessage = "Two-factor authentication is not available for this account.";
			return false;
		}

		if (!power.TryGetTokenProviderRecord<OzTwoFactorTokenProviderRecordAuthenticator>(
				password, OzTwoFactorProviderType.Authenticator, out var tokenProviderRecord))
		{
			errorMessage = "Authenticator verification is not set up for this account.";

			return false;
		}

		// Step and hash are fixed to match the values written into the setup URI: 30 seconds and
		// SHA1.
		Totp totp = new Totp(Base32Encoding.ToBytes(tokenProviderRecord.Secret), step: 30, mode: OtpHashMode.Sha1);

		// RFC 6238 § 6 - verify with ±1 step leniency (window of 1)
		if (!totp.VerifyTotp(token.Trim(), out long timeStepMatched, new VerificationWindow(1, 1))
			|| !TryMarkStepUsed(tokenProviderRecord.Secret, timeStepMatched))
		{
			errorMessage = "Invalid verification code. Please try again.";
			return false;
		}

		errorMessage = null;
		return true;
	}

	/// <summary>
	/// Returns true if an Authenticator record is configured;
	/// no active token is generated or delivered.
	/// </summary>
	public bool CanGenerateToken(OzC user, string password, out string? hint)
	{
		hint = null;
		OzPowerTwoFactorAuth? power = user.PowerHost.GetPower<OzPowerTwoFactorAuth>();
		if (power is null)
			return false;

		if (!power.TryGetTokenProviderRecord<OzTwoFactorTokenProviderRecordAuthenticator>(
				password, OzTwoFactorProviderType.Authenticator, out var record))
			return false;

		// A record with an empty secret cannot verify any code, so it is treated as not
		// configured.
		if (string.IsNullOrEmpty(record.Secret))
			return false;
		// Security Critical: Don't change this hint.
		hint = "";
		return true;
	}

	// -- Setup helpers (called from management API, not the provider interface) -

	/// <summary>
	/// Generates a new TOTP secret and returns the otpUri for QR code display.
	/// The secret is stored by the caller; this method only generates it.
	/// 
	/// Setup flow:
	///   1. Client displays QR code generated from otpUriStr 
	///   2. Client displays raw secret as text fallback
	///   3. User scans code or enters secret into their authenticator app
	///   4. User enters first 6-digit code to confirm app is configured correctly
	///   5. Client sends secret + confirmation code to server
	///   6. Server verifies code against secret before persisting
	/// </summary>
	public bool TryStartSetup(OzC user, out string secret, out string otpUriStr, out string? errorMessage)
	{
		// RFC 6238: 20-byte (160-bit) shared secret — minimum recommended length
		byte[] secretBytes = KeyGeneration.GenerateRandomKey(20);

		// Encode as Base32 (RFC 4648) — standard TOTP secret format accepted
		// by all authenticator apps and TOTP provider libraries
		secret = Base32Encoding.ToString(secretBytes);

		// The issuer and user.ID become the account label that authenticator apps display.
		string issuer = Labeling.ProductTitle;

		// Digits 6 and period 30 must stay equal to the Totp settings used in ValidateToken.
		// Otherwise codes from the app will never verify.
		OtpUri otpUri = new OtpUri(
			OtpType.Totp,
			secret,
			user.ID,
			issuer,
			OtpHashMode.Sha1,
			6,
			30
		);

		otpUriStr = otpUri.ToString();
		errorMessage = null;
		return true;
	}

	/// <summary>
	/// Verifies that the user's first TOTP code matches the generated secret
	/// and then registers the secret in OzPowerTwoFactorAuth.
	/// This confirms the authenticator app was configured correctly before enabling 2FA.
	/// Call after TryStartSetup once the user enters their first code.
	/// </summary>
	public bool TryFinishSetup(OzC user, string secret, string totpCode, out string? errorMessage)
	{
		// Verify the code before persisting the secret
		var totp = new Totp(Base32Encoding.ToBytes(secret));
		// The code is checked before anything is installed, so a wrong first code leaves the
		// user's powers unchanged.
		if (!totp.VerifyTotp(totpCode.Trim(), out _, new VerificationWindow(1, 1)))
		{
			errorMessage = "Invalid verification code. Please try again.";
			return false;
		}
		// Security critical: 
		// Creating the power and adding the provider record must be atomic.
		user.PowerHost.InstallPower(typeof(OzPowerTwoFactorAuth));
		// The power is fetched again after the install, so the record is written to whichever
		// instance the host now holds.
		var power = user.PowerHost.GetPower<OzPowerTwoFactorAuth>();

		if (power is null)
		{
			errorMessage = "Failed to create 2FA power for the user.";
			return false;
		}

		var tokenProviderRecord = new OzTwoFactorTokenProviderRecordAuthenticator()
		{
			CreatedAt = OzDateTime.UtcNow,
			Secret = secret,
		};

		// Replace rather than add, so re-enrolment overwrites the previous secret and only the
		// newest app keeps working.
		if (!power.ReplaceTokenProviderRecord(
				OzTwoFactorProviderType.Authenticator, tokenProviderRecord, out errorMessage))
			return false;

		OzLogger.Log(user.M.LogSource, LogLevel.Info, $"Authenticator two-factor authentication successfully configured.");
		errorMessage = null;
		return true;
	}
}
