// Part of the stand-in for the old Twilio REST helper library (see TwilioRestClient.cs).
namespace Twilio
{
	public class Account : TwilioBase
	{
		public string Sid { get; set; }
		public string FriendlyName { get; set; }
		public string Status { get; set; }
	}
}
