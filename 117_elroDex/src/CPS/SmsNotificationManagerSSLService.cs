namespace elroDex.CPS
{
	/// <summary>
	/// The notification subscription service over HTTPS at the address of the user ID the operator issued for it.
	/// </summary>
	public class SmsNotificationManagerSSLService : SmsNotificationManagerService.SmsNotificationManagerService
	{
		public SmsNotificationManagerSSLService(string userIdHash)
		{
			Url = TDCCPSConnectionSettings.ServiceBaseUrl + "SmsNotificationManagerService/services/SmsNotificationManager/" + userIdHash;
		}
	}
}
