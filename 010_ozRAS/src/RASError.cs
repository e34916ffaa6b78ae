/*
 * Defines the RAS module's numeric message codes and their text templates on top of the shared
 * error log. Codes 4201–4211 are errors and 4251–4252 are informational. The IsError and IsInfo
 * overrides claim their own bands and pass everything else to the base class. GetMessageDescr maps
 * a code to a template whose bracketed tokens, such as [PORT] or [FILENAME], match the name/value
 * pairs that RASModem passes to Report.
 */
using CyneTra;
						 
namespace ozRAS
{
	public class RASError : OzErrorLog
	{
		#region constants
		/// <summary>
		/// Errors use 4200–4249 and info codes start at 4250; RASERROR_MAX caps the info band.
		/// </summary>
		public const int RASERROR_BASE = 4200;
		public const int RASINFO_BASE = 4250;
		public const int RASERROR_MAX = 4299;

		public const int MODEM_NOT_FOUND_ON_PORT = RASERROR_BASE + 1;
		public const int MULTIPLE_MODEMS_ON_PORT = RASERROR_BASE + 2;
		public const int MODEM_NOT_FOUND = RASERROR_BASE + 3;
		public const int MODEM_NOT_OPEN = RASERROR_BASE + 4;
		public const int CANNOT_PROCESS_DCB = RASERROR_BASE + 5;
		public const int COULD_NOT_GET_MODEMNAMES = RASERROR_BASE + 6;
		public const int CANNOT_SAVE_FILE = RASERROR_BASE + 7;
		public const int CANNOT_DISCONNECT = RASERROR_BASE + 8;
		public const int ERROR_CONNECTIONPHASE_TIMEOUT = RASERROR_BASE + 9;
		public const int ERROR_COULD_NOT_CONNECT = RASERROR_BASE + 10;
		public const int CANNOT_UPDATE_PHONEBOOK_ENTRY = RASERROR_BASE + 11;

		public const int INFO_DIALUP = RASINFO_BASE + 1;
		public const int INFO_MODEM = RASINFO_BASE + 2;
		#endregion

		#region initialize / finalize
		public RASError (OzLogger defaultLogger) : base(defaultLogger)
		{
		}
		#endregion

		#region properties
		#endregion

		#region methods
		public override bool IsError(int errorCode)
		{
			// Claims 4200 through 4249 inclusive; MODEM_NOT_OPEN = 4204 returns true here, while
			// 4251 goes on to the base class.
			if(errorCode >= RASERROR_BASE & errorCode < RASINFO_BASE) 
				return true;
			return base.IsError (errorCode);
		}

		public override bool IsInfo(int errorCode)
		{
			// The upper bound is exclusive, so this claims 4250 through 4298: INFO_MODEM = 4252
			// matches, and 4299 itself goes on to the base class.
			if(errorCode >= RASINFO_BASE & errorCode < RASERROR_MAX)
				return true;
			return base.IsInfo (errorCode);
		}

		public override string GetMessageDescr(int errorcode, string paramsUrl)
		{
			string _retVal = "";

			switch (errorcode)
			{
				case CANNOT_UPDATE_PHONEBOOK_ENTRY:
					_retVal = "Cannot update phonebook entry [FILENAME], to turn off default gw option. [ERRORCODE] [ERRORMSG]";
					break;
				case INFO_MODEM:
					_retVal = "Using modem [MODEMNAME] at port [PORT], with speed [SPEED]";
					break;
				case INFO_DIALUP:
					_retVal = "Modem information ([CODE]): [MSG]";
					break;
				case CANNOT_DISCONNECT:
					_retVal = "Cannot disconnect RAS connection. [MSG]";
					break;
				case ERROR_COULD_NOT_CONNECT:
					_retVal = "Could not open connection.";
					break;
				case ERROR_CONNECTIONPHASE_TIMEOUT:
					_retVal = "Timed out while waiting for connection phase to complete.";
					break;
				case CANNOT_SAVE_FILE:
					_retVal = "Cannot save file [FILENAME]. [MSG]";
					break;
				case CANNOT_PROCESS_DCB:
					_retVal = "Cannot process DCB information to find out modem speed.";
					break;
				case MODEM_NOT_OPEN:
					_retVal = "Modem not open. To use this function, call openModem first.";
					break;
				case MODEM_NOT_FOUND:
					_retVal = "Modem not found [NAME].";
					break;
				case MODEM_NOT_FOUND_ON_PORT:
					_retVal = "Could not find a modem on port: [PORT]. Please install a modem driver for this port. A Standard 33600 bps modem would be a good choice.";
					break;
				case MULTIPLE_MODEMS_ON_PORT:
					_retVal = "Cannot decide which modem to use. More then one modem driver is configured for port [PORT].";
					break;
				case COULD_NOT_GET_MODEMNAMES:
					_retVal = "Could not get the name of the modem attached to port [PORT]. [MSG]";
					break;
				// Any code outside this module's list, including base-class codes, gets this
				// generic text rather than a template.
				default:
					_retVal = "Unknown error.";
					break;
			}
			return _retVal;
		}

		#endregion
	}
}
