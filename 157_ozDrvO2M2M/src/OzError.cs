/*
 * Maps the driver's numeric log codes to message templates and to a severity. Codes are grouped by
 * range: 4820 to 4829 are errors, 4830 to 4839 are warnings, and 4840 upward are information. The
 * three Is methods classify any code by those range bounds rather than by the named constants, so
 * a new constant placed inside a range is classified correctly with no change to them.
 * GetMessageDescr supplies the text for each named code.
 */
using CyneTra;



namespace ozDrvO2M2M
{
    class OzError : OzErrorLog
    {
        /// <summary>
        /// Each base is the first code of a ten-wide band, and the next band's base is the
        /// exclusive upper bound in IsError and IsWarning, so a band holds at most base + 1 to base
        /// + 9.
        /// </summary>
        private const int ERROR_BASE = 4820;
        public const int ERROR_HTTP_CANNOTCONNECT = (ERROR_BASE + 1);
        public const int ERROR_CLIENT_CERTIFICATE = (ERROR_BASE + 2);
        public const int ERROR_CLIENT_REQUEST = (ERROR_BASE +3);
        public const int ERROR_UNKNOWN_MT = (ERROR_BASE + 4);
        public const int ERROR_HTTP_CONNECTION_OFFLINE = (ERROR_BASE + 5);
        

        private const int WARN_BASE = 4830;
        public const int WARN_UNSUPPORTED_CHARSET = (WARN_BASE + 1);
        public const int WARN_AUTHTYPE_NOTSUPPORTED = (WARN_BASE + 2);
        public const int WARN_CANNOTPARSE_XML = (WARN_BASE + 3);
        public const int WARN_INVALID_DCS = (WARN_BASE + 4);
        public const int WARN_INVALID_DATEFORMAT = (WARN_BASE + 5);
        public const int WARN_INVALIDPASSWORD = (WARN_BASE + 6);
        public const int WARN_INVALID_PID = (WARN_BASE + 7);
        public const int WARN_REUSEDFROMID = (WARN_BASE + 8);
    
        private const int INFO_BASE = 4840;
        public const int INFO_SENDINGMESSAGE = (INFO_BASE + 1);
        /// <summary>
        /// The info band has no upper bound, so it can grow without touching the checks below.
        /// </summary>
        public const int INFO_SERVICEPOINT = INFO_BASE + 2;

        
        public OzError(OzLogger defaultLogger)
            : base(defaultLogger)
        {
        }

        /// <summary>
        /// Returns a fixed template whose bracketed words, such as [MSG] or [URL], are left as
        /// literal text here. Any unknown code, including each bare base value, falls to the
        /// default and gets an empty string.
        /// </summary>
        public override string GetMessageDescr(int errorcode, string paramsUrl)
        {
            switch (errorcode)
            {
                case ERROR_CLIENT_CERTIFICATE:
                    return "Cannot load X509 client certificate from file '[FILENAME]' using password 'PASSWORD'. Message: [MSG]";
            case ERROR_CLIENT_REQUEST:
                return "Connection offline. HTTP Error: [MSG]. URL: [URL]. ";
            case ERROR_HTTP_CANNOTCONNECT:
                return "Cannot connect to HTTP server. [MSG]";
            case ERROR_HTTP_CONNECTION_OFFLINE:
                return "Connection offline. The HTTP request was unsuccessful.";
                
            
                case WARN_UNSUPPORTED_CHARSET:
                    return "Unsupported characters set. [CHARSET]";
                case WARN_AUTHTYPE_NOTSUPPORTED:
                    return "Authentication type '[TYPE]' is not supported.";
                case WARN_CANNOTPARSE_XML:
                    return "Cannot parse received XML. [MSG]";
                case WARN_INVALID_DCS:
                    return "Invalid data coding scheme (DCS) value. [DCS]";
                case WARN_INVALID_DATEFORMAT:
                    return "Invalid date format [TIMESTR], expected format is [FORMAT]";
                case WARN_INVALIDPASSWORD:
                    return "Invalid hash password with data: from-client: [CLIENT], from-id: [ID], built hash: [BUILT], received hash: [RECEIVED]";
                case WARN_INVALID_PID:
                    return "Invalid protocol identifier (PID) value. [PID]";
                
                case WARN_REUSEDFROMID:
                    return "This from-id '[FROMID]' has already been used previously at [FIRSTUSE].";
            case INFO_SENDINGMESSAGE:
                return "Sending xml data to [URL]. [DATA].";
            case INFO_SERVICEPOINT:
                return "Using HTTP service point: [SERVICEPOINT]";
                default:
                    return "";
            }

        }

        public override bool IsError(int errorCode)
        {
            // Example: 4823 (ERROR_CLIENT_REQUEST) is at least 4820 and below 4830, so this
            // returns true, while 4831 fails the upper bound. On two bools, & gives the same
            // result as && but always evaluates both sides.
            if (errorCode >= ERROR_BASE & errorCode < WARN_BASE)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override bool IsWarning(int errorCode)
        {
            // Example: 4838 (WARN_REUSEDFROMID) lies within 4830 to 4839, so this returns true,
            // while 4840 is excluded and counts as info.
            if (errorCode >= WARN_BASE & errorCode < INFO_BASE)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override bool IsInfo(int errorCode)
        {
            // There is no upper bound, so any code of 4840 or more counts as info, including a
            // code with no case in GetMessageDescr, such as 5000. Codes below 4820 are none of the
            // three kinds.
            if (errorCode >= INFO_BASE)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
