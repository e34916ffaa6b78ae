#nullable enable
namespace Ozeki;

/// <summary>
/// Second factor by SMS: the code goes to the phone number stored at setup through the chosen
/// SMS connection.
/// </summary>
public class OzTwoFactorTokenProviderPhoneNumber : OzTwoFactorTokenProviderMessage
{
	public override OzTwoFactorProviderType Type => OzTwoFactorProviderType.PhoneNumber;

	protected override string TargetName => "Phone number";

	protected override bool TryGetDestination(OzPowerTwoFactorAuth power, string password, out string connectionId, out string target)
	{
		connectionId = target = "";
		if (!power.TryGetTokenProviderRecord<OzTwoFactorTokenProviderRecordPhoneNumber>(password, OzTwoFactorProviderType.PhoneNumber, out var record) || record == null)
			return false;
		connectionId = record.ToConnection;
		target = record.ToPhoneNumber;
		return true;
	}

	protected override OzTwoFactorTokenProviderRecord CreateRecord(string connectionId, string target)
	{
		return new OzTwoFactorTokenProviderRecordPhoneNumber
		{
			CreatedAt = OzDateTime.UtcNow,
			ToConnection = connectionId,
			ToPhoneNumber = target,
		};
	}
}
