namespace elroDex.CPS
{
	/// <summary>
	/// The sending service over HTTPS at the address of the user ID the operator issued for it.
	/// </summary>
	public class SendSmsSSLService : SendSmsService.SendSmsService
	{
		public SendSmsSSLService(string userIdHash)
		{
			Url = TDCCPSConnectionSettings.ServiceBaseUrl + "SendSmsService/services/SendSms/" + userIdHash;
		}
	}
}
