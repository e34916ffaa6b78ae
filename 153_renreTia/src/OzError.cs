/*
 * Maps this component's numeric log codes to message templates and tells the base error log which
 * codes are errors and which are information. Error codes run from 4601 to 4608 and information
 * codes are 4611 and 4612, and each template can carry bracketed placeholders such as [MSG], [URL]
 * or [FILE].
 */
using System;

namespace renreTia
{
    internal class OzError : CyneTra.OzErrorLog
	{
        /// <summary>
        /// The base value 4600 is not itself a code, since codes start at base plus one.
        /// </summary>
        private const Int32 ERROR_BASE = 4600;
		
		public const Int32 ERROR_HTTPREQUEST = ERROR_BASE + 1;
		public const Int32 ERROR_INVALID_ENCODING = ERROR_BASE + 2;
        public const Int32 ERROR_EMPTY_RESPONSE = ERROR_BASE + 3;
		public const Int32 ERROR_UNEXPECTED_RESPONSE = ERROR_BASE + 4;
		public const int ERROR_SMSC_REJECTED = ERROR_BASE + 5;
		public const int ERROR_CLIENT_REQUEST = ERROR_BASE + 6;
		public const Int32 ERROR_HTTP_CANNOTCONNECT = ERROR_BASE + 7;
		public const Int32 ERROR_FILE_CANNOTREAD = ERROR_BASE + 8;
		
        /// <summary>
        /// The information range starts above the last error code (4608), and IsError uses this
        /// base as its upper bound.
        /// </summary>
        private const Int32 INFO_BASE = 4610;
		
		public const Int32 INFO_REQUEST_SENT = INFO_BASE + 1;
		public const Int32 INFO_RESPONSE_RECEIVED = INFO_BASE + 2;
		
		public OzError (CyneTra.OzLogger defaultLogger) : base (defaultLogger)
        {	
        }
		
		public override string GetMessageDescr(Int32 errorcode, string paramsUrl)
		{
		    switch (errorcode)
			{
				case ERROR_HTTPREQUEST :
				    return "HTTP Request Error. [MSG]";                
				case ERROR_INVALID_ENCODING :
					return "Unknown encoding '[ENCNAME]'. utf8 is going to be used.";
                case ERROR_EMPTY_RESPONSE :
                    return "Unexpected empty response has been received from the server.";
				case ERROR_UNEXPECTED_RESPONSE:
					return "Unexpected response has been received from the server.";
				case ERROR_SMSC_REJECTED :
					return "The SMSC rejected the message. [MSG]";

				// Information messages follow:
				// ----------------------------
				case INFO_REQUEST_SENT :
					return "HTTP request sent to [URL]";
				case INFO_RESPONSE_RECEIVED :
					return "HTTP response received from [URL]";
                case ERROR_CLIENT_REQUEST:
                    return "HTTP Error: [MSG]. URL: [URL]. ";
                case ERROR_HTTP_CANNOTCONNECT:
                    return "Cannot connect to HTTP server. [MSG]";
				case ERROR_FILE_CANNOTREAD:
					return "Unable to read file: [FILE]";
				default :
				    // Codes with no template, such as 4609 or either base value, give an empty
				    // string.
				    return "";
			}    
		}

        public override Boolean IsError (int errorCode)
		{
            // For example, 4605 gives true and 4610 gives false.
            if (errorCode >= ERROR_BASE & errorCode < INFO_BASE)
				return true;
			
			return false;
		}

        public override Boolean IsWarning (int errorCode)
		{
			return false;
		}

        public override Boolean IsInfo (int errorCode)
		{
            // There is no upper bound, so any code from 4610 upward counts as information, even
            // one with no template here.
            if (errorCode >= INFO_BASE)
				return true;
			
			return false;
		}
    }
}
