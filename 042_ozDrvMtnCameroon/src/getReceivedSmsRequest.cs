namespace ozDrvMtnCameroon
{
	/// <summary>
	/// One getReceivedSms call: the SOAP header, the body, the service URL and the driver instance that
	/// logs the exchange.
	/// </summary>
	public class getReceivedSmsRequest
	{
		public RequestSOAPHeader Header { get; set; }

		public getReceivedSms Body { get; set; }

		public string Url { get; set; }

		public Main MainInstance { get; set; }
	}
}
