using System;

namespace dorlaNex
{
	/// <summary>
	/// The text of one message the MM4 listener received (the mail data, headers included).
	/// </summary>
	public class OzMm4MessageReceivedArgs : EventArgs
	{
		public String Message { get; private set; }

		public OzMm4MessageReceivedArgs(String message)
		{
			Message = message;
		}
	}
}
