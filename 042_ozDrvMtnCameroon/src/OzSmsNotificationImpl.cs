/*
 * Starts and stops SMS notifications through a new notification-manager client built for each call
 * from the request's URL, SOAP header and Main instance. The subclass passes every HTTP response,
 * together with that Main instance, to Utilities.ParseWebResponse before the SOAP layer reads the
 * reply.
 */
using System.Net;

namespace ozDrvMtnCameroon
{
	public class OzSmsNotificationImpl
	{
		public static startSmsNotificationResponse SendStartSmsNotification(startSmsNotificationRequest request)
		{
			OzSmsNotificationManagerService service = new OzSmsNotificationManagerService()
			{
				Url = request.Url,
				PreAuthenticate = true,
				Header = request.Header,
				MainInstance = request.MainInstance
			};

			return service.startSmsNotification(request.Body);
		}

		public static void SendStopSmsNotification(stopSmsNotificationRequest request)
		{
			OzSmsNotificationManagerService service = new OzSmsNotificationManagerService()
			{
				Url = request.Url,
				PreAuthenticate = true,
				Header = request.Header,
				MainInstance = request.MainInstance
			};

			service.stopSmsNotification(request.Body);
		}
	}

	public class OzSmsNotificationManagerService : SmsNotificationManagerService
	{
		public Main MainInstance { get; set; }

		protected override WebResponse GetWebResponse(WebRequest request)
		{
			WebResponse response = base.GetWebResponse(request);
			// The as-cast yields null for a response that is not HTTP; the same response object is
			// then returned to the SOAP layer.
			Utilities.ParseWebResponse(response as HttpWebResponse, MainInstance);
			return response;
		}
	}
}
