namespace ozDrvMtnCameroon
{
	/// <summary>
	/// One startSmsNotification call: the SOAP header, the body, the service URL and the driver instance that
	/// logs the exchange.
	/// </summary>
	public class startSmsNotificationRequest
	{
		public RequestSOAPHeader Header { get; set; }

		public startSmsNotification Body { get; set; }

		public string Url { get; set; }

		public Main MainInstance { get; set; }
	}
}
