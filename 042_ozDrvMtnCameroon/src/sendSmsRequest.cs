namespace ozDrvMtnCameroon
{
	/// <summary>
	/// One sendSms call: the SOAP header, the body, the service URL and the driver instance that
	/// logs the exchange.
	/// </summary>
	public class sendSmsRequest
	{
		public RequestSOAPHeader Header { get; set; }

		public sendSms Body { get; set; }

		public string Url { get; set; }

		public Main MainInstance { get; set; }
	}
}
