namespace ozDrvMtnCameroon
{
	/// <summary>
	/// One stopSmsNotification call: the SOAP header, the body, the service URL and the driver instance that
	/// logs the exchange.
	/// </summary>
	public class stopSmsNotificationRequest
	{
		public RequestSOAPHeader Header { get; set; }

		public stopSmsNotification Body { get; set; }

		public string Url { get; set; }

		public Main MainInstance { get; set; }
	}
}
