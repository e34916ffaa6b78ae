/*
 * Gives each numeric log code of this connection its message text and sorts the codes into errors,
 * warnings and infos by range. The two-argument Report hands the text to the inherited
 * three-argument Report under the MSG parameter. The three Is methods split the codes at
 * ERROR_BASE, WARN_BASE and INFO_BASE.
 */
using CyneTra;

namespace elroDex
{
	/// <summary>
	/// Log messages of the TDC CPS connection (codes 4600-4639); every code carries its text in
	/// the MSG parameter.
	/// </summary>
	public class ozError : OzErrorLog
	{
		private const int ERROR_BASE = 4600;
		/// <summary>
		/// The bases make 4600-4609 errors, 4610-4613 warnings and 4614 upward infos; for example,
		/// 4612 is a warning.
		/// </summary>
		private const int WARN_BASE = ERROR_BASE + 10;
		private const int INFO_BASE = ERROR_BASE + 14;

		public ozError(OzLogger defaultLogger)
			: base(defaultLogger)
		{ }

		public string Report(int errorcode, string message)
		{
			return Report(errorcode, "MSG", message);
		}

		public override string GetMessageDescr(int errorcode, string paramsUrl)
		{
			switch (errorcode)
			{
				case 4601: return "Unknown message received by the notification web service: [MSG]";
				case 4602: return "Cannot start the notification web service: [MSG]";
				case 4603: return "Error while [MSG]";
				case 4604: return "Missing configuration: [MSG]";
				case 4605: return "Invalid parameter: [MSG]";
				case 4606: return "Network error: [MSG]";
				case 4607: return "Cannot [MSG]";
				case 4608: return "Invalid address: [MSG]";
				case 4609: return "TDC returned an error: [MSG]";
				case 4614: return "[MSG]";
				case 4615: return "[MSG]";
				case 4619: return "[MSG]";
				case 4621: return "[MSG]";
				case 4623: return "[MSG]";
				case 4624: return "TDC provider shut down.";
				case 4627: return "[MSG]";
				case 4628: return "[MSG]";
				case 4629: return "Notification web service started.";
				case 4630: return "[MSG]";
				case 4631: return "[MSG]";
			}
			// A code with no case, such as 4600 or 4610, gets an empty description.
			return "";
		}

		public override bool IsError(int errorCode)
		{
			return errorCode >= ERROR_BASE && errorCode < WARN_BASE;
		}

		public override bool IsWarning(int errorCode)
		{
			return errorCode >= WARN_BASE && errorCode < INFO_BASE;
		}

		public override bool IsInfo(int errorCode)
		{
			// There is no upper bound here, so any code from 4614 up counts as info, including
			// codes above 4639.
			return errorCode >= INFO_BASE;
		}
	}
}
