namespace elroDex.CPS
{
	/// <summary>
	/// The polling service over HTTPS at the address of the user ID the operator issued for it.
	/// </summary>
	public class ReceiveSmsSSLService : ReveiceSmsService.ReceiveSmsService
	{
		public ReceiveSmsSSLService(string userIdHash)
		{
			Url = TDCCPSConnectionSettings.ServiceBaseUrl + "ReceiveSmsService/services/ReceiveSms/" + userIdHash;
		}
	}
}
