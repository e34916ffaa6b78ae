// Part of the stand-in for the old Twilio REST helper library (see TwilioRestClient.cs).
namespace Twilio
{
	public class SMSMessage : TwilioBase
	{
		public string Sid { get; set; }
		public string From { get; set; }
		public string To { get; set; }
		public string Body { get; set; }
		public string Status { get; set; }
	}
}
