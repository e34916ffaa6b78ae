/*
 * Polls stored incoming SMS: SendGetReceivedSms copies URL, header and owning Main onto a new
 * proxy, calls getReceivedSms once and wraps the result; the proxy subclass runs each HTTP
 * response through Utilities.ParseWebResponse.
 */
using System.Net;

namespace ozDrvMtnCameroon
{
	public class OzGetReceivedSmsImpl
    {
		public static getReceivedSmsResponse SendGetReceivedSms(getReceivedSmsRequest request)
		{
			OzGetReceivedSmsManagerService service = new OzGetReceivedSmsManagerService()
			{
				Url = request.Url,
				PreAuthenticate = true,
				Header = request.Header,
				MainInstance = request.MainInstance
			};

			return new getReceivedSmsResponse(service.getReceivedSms(request.Body));
		}
	}

	public class OzGetReceivedSmsManagerService : GetReceivedSmsService
	{
		public Main MainInstance { get; set; }

		/// <summary>
		/// A 500 reply makes ParseWebResponse throw, so the fault reaches GetReceivedSms's catch.
		/// </summary>
		protected override WebResponse GetWebResponse(WebRequest request)
		{
			WebResponse response = base.GetWebResponse(request);
			Utilities.ParseWebResponse(response as HttpWebResponse, MainInstance);
			return response;
		}
	}
}
