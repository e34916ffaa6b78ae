// Part of the stand-in for the old Twilio REST helper library (see TwilioRestClient.cs).
namespace Twilio
{
	public abstract class TwilioBase
	{
		public RestException RestException;
	}
}
