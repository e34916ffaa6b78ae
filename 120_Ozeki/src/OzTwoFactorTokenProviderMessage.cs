#nullable enable
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace Ozeki;

/// <summary>
/// Token provider that sends a six-digit code in a message through one of the user's
/// connections (e-mail or SMS). A code is valid for five minutes and for one check only.
/// </summary>
public abstract class OzTwoFactorTokenProviderMessage : IOzTwoFactorTokenProvider, IDisposable
{
	/// <summary>
	/// The setup codes this provider object sent; they are dropped when it is disposed (the
	/// setup page closed).
	/// </summary>
	private readonly ConcurrentDictionary<string, bool> _startedSetups = new();

	private sealed record PendingCode(string Code, string Target, string ConnectionId, DateTime ExpiresAt);

	private static readonly ConcurrentDictionary<string, PendingCode> _pending = new();
	private static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(5);

	public abstract OzTwoFactorProviderType Type { get; }

	/// <summary>
	/// The connection and target stored for the user, or false when not set up.
	/// </summary>
	protected abstract bool TryGetDestination(OzPowerTwoFactorAuth power, string password, out string connectionId, out string target);

	protected abstract OzTwoFactorTokenProviderRecord CreateRecord(string connectionId, string target);

	protected abstract string TargetName { get; }

	private string key(OzC user, string purpose) => user.ID + "|" + Type + "|" + purpose;

	private static bool sameTarget(string a, string b) =>
		string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);

	private bool sendCode(OzC user, string purpose, string connectionId, string target, out string? errorMessage)
	{
		if (OzConnectionManager.Instance[connectionId] == null)
		{
			errorMessage = "The connection for sending the code is not available.";
			return false;
		}
		string code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
		_pending[key(user, purpose)] = new PendingCode(code, target, connectionId, OzDateTime.UtcNow.Add(CodeLifetime));
		var message = new OzMessage(user.ID, user.ID, connectionId, target, "Your verification code: " + code);
		user.Msg.Out(message);
		errorMessage = null;
		return true;
	}

	private bool checkCode(OzC user, string purpose, string? target, string code, out PendingCode? pending, out string? errorMessage)
	{
		if (!_pending.TryRemove(key(user, purpose), out pending) || pending.ExpiresAt < OzDateTime.UtcNow)
		{
			errorMessage = "The verification code has expired. Please request a new one.";
			return false;
		}
		if (target != null && !sameTarget(target, pending.Target) || !string.Equals(pending.Code, (code ?? "").Trim(), StringComparison.Ordinal))
		{
			errorMessage = "Invalid verification code. Please try again.";
			return false;
		}
		errorMessage = null;
		return true;
	}

	public bool GenerateToken(OzC user, string password, string? userProvidedTarget, out string? errorMessage)
	{
		var power = user.PowerHost.GetPower<OzPowerTwoFactorAuth>();
		if (power is null || !TryGetDestination(power, password, out string connectionId, out string target))
		{
			errorMessage = TargetName + " verification is not set up for this account.";
			return false;
		}
		if (!sameTarget(userProvidedTarget ?? "", target))
		{
			errorMessage = "The " + TargetName.ToLowerInvariant() + " does not match the one given at setup.";
			return false;
		}
		return sendCode(user, "login", connectionId, target, out errorMessage);
	}

	public bool ValidateToken(OzC user, string password, string token, out string? errorMessage)
	{
		return checkCode(user, "login", null, token, out _, out errorMessage);
	}

	public bool CanGenerateToken(OzC user, string password, out string? hint)
	{
		hint = null;
		var power = user.PowerHost.GetPower<OzPowerTwoFactorAuth>();
		if (power is null || !TryGetDestination(power, password, out _, out string target) || string.IsNullOrEmpty(target))
			return false;
		hint = Mask(target);
		return true;
	}

	/// <summary>
	/// The target with most of it hidden, e.g. "j***@example.com" or "***4567".
	/// </summary>
	protected virtual string Mask(string target)
	{
		int at = target.IndexOf('@');
		if (at > 0)
			return target.Substring(0, 1) + "***" + target.Substring(at);
		return target.Length <= 4 ? "***" : "***" + target.Substring(target.Length - 4);
	}

	/// <summary>
	/// Sends a code to the new target; setup finishes once the user enters it.
	/// </summary>
	public bool TryStartSetup(OzC user, string? connectionId, string target, out string? errorMessage)
	{
		if (string.IsNullOrEmpty(connectionId))
		{
			errorMessage = "Please select a connection for sending the code.";
			return false;
		}
		if (string.IsNullOrWhiteSpace(target))
		{
			errorMessage = "Please enter the " + TargetName.ToLowerInvariant() + ".";
			return false;
		}
		_startedSetups[key(user, "setup")] = true;
		return sendCode(user, "setup", connectionId, target.Trim(), out errorMessage);
	}

	/// <summary>
	/// Checks the code sent by TryStartSetup and stores the target for the user.
	/// </summary>
	public bool TryFinishSetup(OzC user, string connectionId, string target, string code, out string? errorMessage)
	{
		if (!checkCode(user, "setup", target, code, out var pending, out errorMessage))
			return false;
		if (!string.Equals(pending!.ConnectionId, connectionId, StringComparison.Ordinal))
		{
			errorMessage = "The connection changed since the code was sent. Please request a new code.";
			return false;
		}

		user.PowerHost.InstallPower(typeof(OzPowerTwoFactorAuth));
		var power = user.PowerHost.GetPower<OzPowerTwoFactorAuth>();
		if (power is null)
		{
			errorMessage = "Failed to create 2FA power for the user.";
			return false;
		}
		if (!power.ReplaceTokenProviderRecord(Type, CreateRecord(connectionId, pending.Target), out errorMessage))
			return false;

		OzLogger.Log(user.M.LogSource, LogLevel.Info, TargetName + " two-factor authentication successfully configured.");
		errorMessage = null;
		return true;
	}

	public void Dispose()
	{
		foreach (var k in _startedSetups.Keys)
			_pending.TryRemove(k, out _);
		_startedSetups.Clear();
	}
}
