namespace Ozeki
{
	/// *
	/// * Description:
	/// * ============
	/// *
	/// * contains codes for typical RAS errors (failover errors)
	/// *
	public class NGRASError : OzNGErrorLog
    {
		/// *
		/// * Description:
		/// * ============
		/// *
		/// * base for RAS related errors
		/// *
		public const int RASERROR_BASE = 4200;

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * base for RAS related messages
		/// *
		public const int RASINFO_BASE = 4250;

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * maximum supported ras error number
		/// *
		public const int RASERROR_MAX = 4299;

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * no modem
		/// *
		public const int MODEM_NOT_FOUND_ON_PORT = 4201;

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * more than one modem configured for the port
		/// *
		public const int MULTIPLE_MODEMS_ON_PORT = 4202;

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * cannot open modem with given name
		/// *
		public const int MODEM_NOT_FOUND = 4203;

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * modem not open
		/// *
		public const int MODEM_NOT_OPEN = 4204;

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * cannot process DCB information
		/// *
		public const int CANNOT_PROCESS_DCB = 4205;

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * cannot get the modem names
		/// *
		public const int COULD_NOT_GET_MODEMNAMES = 4206;


		/// *
		/// * Description:
		/// * ============
		/// *
		/// * failure to save phone book file
		/// *
		public const int CANNOT_SAVE_FILE = 4207;

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * cannot disconnect
		/// *
		public const int CANNOT_DISCONNECT = 4208;

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * Timed out.
		/// *
		public const int ERROR_CONNECTIONPHASE_TIMEOUT = 4209;

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * connection failed
		/// *
		public const int ERROR_COULD_NOT_CONNECT = 4210;

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * unable to update phone book
		/// *
		public const int CANNOT_UPDATE_PHONEBOOK_ENTRY = 4211;

		// info
		/// *
		/// * Description:
		/// * ============
		/// *
		/// * not an error - progress report
		/// *
		public const int INFO_DIALUP = 4251;

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * not an error - progress report
		/// *
		public const int INFO_MODEM = 4252;
		
		/// *
		/// * Description:
		/// * ============
		/// *
		/// * creates with a default error logger (argument: defaultLogger)
		/// *
		public NGRASError(OzLogSource defaultLogger) : base(defaultLogger)
        {
		}

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * tells whether an error code is an error 
		/// *
		public override bool IsError(int errorCode)
        {
            bool retVal;

            // Codes 4200 to 4249 are errors here. Anything else goes to the base ranges, so 1800
            // to 2799 still count as errors for this scope.
            if ((errorCode >= RASERROR_BASE & errorCode < RASINFO_BASE))
            {
                retVal = true;
            }
            else
            {
                retVal = base.IsError(errorCode);
            }
            return retVal;
		}

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * tells whether an error is just an information
		/// *
		public override bool IsInfo(int errorCode)
        {
            // The upper bound is exclusive, so 4299 itself is not info here. It falls through to
            // the base check, which treats every code of 3000 or above as info anyway.
            if ((errorCode >= RASINFO_BASE & errorCode < RASERROR_MAX))
            {
                return true;
            }
            return base.IsInfo(errorCode);
        }

		/// *
		/// * Description:
		/// * ============
		/// *
		/// * returns the message description for an error message separated per error scope. This is the function that needs to be derived instead of GetMessage (which edits all text fields in the message like [MSG])
		/// *
		public override string GetMessageDescr(int errorcode, string paramsUrl)
        {
            // Returning a non-empty string stops the base lookup. "Unknown error." is returned for
            // codes of other scopes too. Callers only reach this method for codes the base switch
            // does not handle.
            string retVal = "";

            switch (errorcode)
            {
                case ERROR_COULD_NOT_CONNECT:
                    retVal = "Could not open connection.";
                    break;

                case ERROR_CONNECTIONPHASE_TIMEOUT:
                    retVal = "Timed out while waiting for connection phase to complete.";
                    break;

                case INFO_DIALUP:
                    // INFO_DIALUP fills [CODE] and [MSG] from the caller's parameters. A
                    // placeholder with no matching parameter stays in the text as written.
                    retVal = "Modem information ([CODE]): [MSG]";
                    break;

                case CANNOT_DISCONNECT:
                    retVal = "Cannot disconnect RAS connection. [MSG]";
                    break;

                case CANNOT_SAVE_FILE:
                    retVal = "Cannot save file [FILENAME]. [MSG]";
                    break;

                case CANNOT_PROCESS_DCB:
                    retVal = "Cannot process DCB information to find out modem speed.";
                    break;

                case MODEM_NOT_OPEN:
                    retVal = "Modem not open. To use this function, call openModem first.";
                    break;

                case MODEM_NOT_FOUND:
                    retVal = "Modem not found [NAME].";
                    break;

                case MODEM_NOT_FOUND_ON_PORT:
                    retVal = "Could not find a modem on port: [PORT]. Please install a modem driver for this port. A Standard 33600 bps modem would be a good choice.";
                    break;

                case MULTIPLE_MODEMS_ON_PORT:
                    retVal = "Cannot decide which modem to use. More then one modem driver is configured for port [PORT].";
                    break;

                case COULD_NOT_GET_MODEMNAMES:
                    retVal = "Could not get the name of the modem attached to port [PORT]. [MSG]";
                    break;

                case CANNOT_UPDATE_PHONEBOOK_ENTRY:
                    retVal = "Cannot update phonebook entry [FILENAME], to turn off default gw option. [ERRORCODE] [ERRORMSG]";
                    break;

                default:
                    // INFO_MODEM is handled in the default branch. Moving it to its own case gives
                    // the same result.
                    if (errorcode == INFO_MODEM)
                    {
                        retVal = "Using modem [MODEMNAME] at port [PORT], with speed [SPEED]";
                    }
                    else
                    {
                        retVal = "Unknown error.";
                    }
                    break;
            }
            return retVal;
        }


	}


}
