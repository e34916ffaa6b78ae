/*
 * Defines this component's numeric message codes and gives each one a text template. The codes
 * fall into three ranges set by three base constants: errors, warnings and informational messages.
 * GetMessageDescr turns a code into its template. IsError, IsWarning and IsInfo sort a code into
 * one of the ranges by comparing it with the bases.
 */
using CyneTra;

namespace evreVia
{
    internal class OzError : OzErrorLog
    {
        // Errors
        const int ERROR_BASE = 0x12F2;
        public const int ERROR_MM7_CANNOTCONNECT = ERROR_BASE + 1;
        public const int ERROR_MM7_CANNOTSUBMIT = ERROR_BASE + 2;
        public const int ERROR_HTTP_CANNOTCONNECT = ERROR_BASE + 3;
        public const int ERROR_CLIENT_REQUEST = ERROR_BASE + 4;
        public const int ERROR_MM7_SUBMITREJECTED = ERROR_BASE + 5;
        public const int ERROR_MM7_UNKOWNFORMAT = ERROR_BASE + 6;

        // Warnings
        const int WARN_BASE = 0x12FC;
        public const int WARN_CANNOTREAD_ATTACHMENT = WARN_BASE + 1;
        public const int WARN_MM7_EMPTYRESPONSE = WARN_BASE + 2;
        public const int WARN_MM7_UNKNOWNRESPONSE = WARN_BASE + 3;
        public const int WARN_CANNOTSAVE_MESSAGE = WARN_BASE + 4;
        public const int WARN_CANNOTSAVE_ATTACHMENT = WARN_BASE + 5;

        // Information
        const int INFO_BASE = 0x1306;
        public const int INFO_INCOMING_MESSAGE = INFO_BASE + 1;
        public const int INFO_NEWCALLBACKID = INFO_BASE + 2;

        public OzError(OzLogger defaultLogger) : base(defaultLogger)
        {
        }

        /// <summary>
        /// Bracketed tokens such as [MSG], [URL], [FILENAME], [TYPE], [MESSAGEID] and [CALLBACKID]
        /// are returned exactly as written, because this method does not fill them in. Any code
        /// without a case, including a base value, gets an empty string.
        /// </summary>
        public override string GetMessageDescr(int errorcode, string paramsUrl)
        {
            switch (errorcode)
            {
                case WARN_MM7_UNKNOWNRESPONSE:
                    return "Unexpected HTTP response received from MM7 service provider. Treating as successful delivery to network.";
                case WARN_MM7_EMPTYRESPONSE:
                    return "Empty HTTP response received from MM7 service provider. Treating as successful delivery to network, because no status information is available";
                case ERROR_MM7_CANNOTCONNECT:
                    return "Cannot connect to MM7 server. [MSG]";
                case ERROR_MM7_CANNOTSUBMIT:
                    return "Cannot submit MMS message over through the MM7 connection.";
                case ERROR_HTTP_CANNOTCONNECT:
                    return "Cannot connect to HTTP server. [MSG]";
                case ERROR_CLIENT_REQUEST:
                    return "HTTP Error: [MSG]. URL: [URL]. ";
                case WARN_CANNOTREAD_ATTACHMENT:
                    return "Cannot read attachemnt [FILENAME]. [MSG]";
                case ERROR_MM7_UNKOWNFORMAT:
                    return "Unkown or non standard message.";
                case WARN_CANNOTSAVE_MESSAGE:
                    return "Cannot read message [FILENAME].";
                case WARN_CANNOTSAVE_ATTACHMENT:
                    return "Cannot save attachemnt [FILENAME]";
                case INFO_INCOMING_MESSAGE:
                    return "Incoming [TYPE] @ [URL].";
                case INFO_NEWCALLBACKID:
                    return "Message [MESSAGEID] has a new callbackID [CALLBACKID].";
                default:
                    return "";
            }
        }

        /// <summary>
        /// This is a half-open range check. For example, ERROR_BASE + 6 is below WARN_BASE and
        /// returns true, while WARN_BASE + 1 does not. A code below ERROR_BASE is not an error, a
        /// warning or info.
        /// </summary>
        public override bool IsError(int errorCode)
        {
            if (errorCode >= ERROR_BASE && errorCode < WARN_BASE)
            {
                return true;
            }
            return false;
        }

        public override bool IsWarning(int errorCode)
        {
            if (errorCode >= WARN_BASE && errorCode < INFO_BASE)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This range has no upper bound, so every code at or above INFO_BASE counts as info,
        /// including codes that have no template.
        /// </summary>
        public override bool IsInfo(int errorCode)
        {
            if (errorCode >= INFO_BASE)
            {
                return true;
            }
            return false;
        }

    }
}
