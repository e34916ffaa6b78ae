namespace ozDrvMtnCameroon
{
	/// <summary>
	/// One getSmsDeliveryStatus call: the SOAP header, the body, the service URL and the driver instance that
	/// logs the exchange.
	/// </summary>
	public class getSmsDeliveryStatusRequest
	{
		public RequestSOAPHeader Header { get; set; }

		public getSmsDeliveryStatus Body { get; set; }

		public string Url { get; set; }

		public Main MainInstance { get; set; }
	}
}
