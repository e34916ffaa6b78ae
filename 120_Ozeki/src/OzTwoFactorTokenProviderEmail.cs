#nullable enable
namespace Ozeki;

/// <summary>
/// Second factor by e-mail: the code goes to the address stored at setup through the chosen
/// e-mail connection.
/// </summary>
public class OzTwoFactorTokenProviderEmail : OzTwoFactorTokenProviderMessage
{
	public override OzTwoFactorProviderType Type => OzTwoFactorProviderType.Email;

	protected override string TargetName => "Email address";

	protected override bool TryGetDestination(OzPowerTwoFactorAuth power, string password, out string connectionId, out string target)
	{
		connectionId = target = "";
		if (!power.TryGetTokenProviderRecord<OzTwoFactorTokenProviderRecordEmail>(password, OzTwoFactorProviderType.Email, out var record) || record == null)
			return false;
		connectionId = record.ToConnection;
		target = record.ToEmail;
		return true;
	}

	protected override OzTwoFactorTokenProviderRecord CreateRecord(string connectionId, string target)
	{
		return new OzTwoFactorTokenProviderRecordEmail
		{
			CreatedAt = OzDateTime.UtcNow,
			ToConnection = connectionId,
			ToEmail = target,
		};
	}
}
