// Part of the stand-in for the old Twilio REST helper library (see TwilioRestClient.cs).
namespace Twilio
{
	public class RestException
	{
		public string Status { get; set; }
		public string Code { get; set; }
		public string Message { get; set; }
		public string MoreInfo { get; set; }
	}
}
