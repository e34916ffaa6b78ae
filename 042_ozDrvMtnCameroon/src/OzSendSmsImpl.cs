/*
 * Wraps the send service: each static call builds a new OzSendSmsService from the request's URL,
 * SOAP header and owning Main and makes one synchronous call; the proxy subclass passes every HTTP
 * response through Utilities.ParseWebResponse, turning 500 replies into exceptions.
 */
using System.Net;

namespace ozDrvMtnCameroon
{
	public class OzSendSmsImpl
	{
		public static sendSmsResponse SendSms(sendSmsRequest request)
		{
			OzSendSmsService service = new OzSendSmsService()
			{
				Url = request.Url,
				PreAuthenticate = true,
				Header = request.Header,
				MainInstance = request.MainInstance
			};

			return service.sendSms(request.Body);
		}

		public static DeliveryInformation[] SendGetSmsDeliveryStatus(getSmsDeliveryStatusRequest request)
		{
			OzSendSmsService service = new OzSendSmsService()
			{
				Url = request.Url,
				PreAuthenticate = true,
				Header = request.Header,
				MainInstance = request.MainInstance
			};

			return service.getSmsDeliveryStatus(request.Body);
		}
	}

	public class OzSendSmsService : SendSmsService
	{
		public Main MainInstance { get; set; }

		protected override WebResponse GetWebResponse(WebRequest request)
		{
			// A thrown fault stops the proxy before it reads this response.
			WebResponse response = base.GetWebResponse(request);
			Utilities.ParseWebResponse(response as HttpWebResponse, MainInstance);
			return response;
		}
	}
}
