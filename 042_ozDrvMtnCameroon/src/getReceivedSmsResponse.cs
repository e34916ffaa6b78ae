namespace ozDrvMtnCameroon
{
	/// <summary>
	/// The messages getReceivedSms returned.
	/// </summary>
	public class getReceivedSmsResponse
	{
		public SmsMessage[] SmsMessages { get; private set; }

		public getReceivedSmsResponse(SmsMessage[] smsMessages)
		{
			SmsMessages = smsMessages ?? new SmsMessage[0];
		}
	}
}
