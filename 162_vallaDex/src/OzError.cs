/*
 * Maps the USSD connection's numeric codes to log texts and sorts any code into error, warning or
 * information by range, for the OzErrorLog base it extends. Codes are built as offsets from
 * private bases, so moving ERROR_BASE shifts every code and range together. GetMessageDescr
 * answers with a fixed text per code, some holding a [MSG] marker, and an empty string for any
 * other code.
 */
using CyneTra;

namespace vallaDex
{
    /// <summary>
    /// Error, warning and information texts of the USSD connection. Errors are 5700-5709,
    /// warnings 5710-5719, information from 5720.
    /// </summary>
    internal class OzError : OzErrorLog
    {
        private const int ERROR_BASE = 5700;
        public const int ERROR_HANDSHAKE_TIMEOUT = ERROR_BASE + 1;
        public const int ERROR_EMPTY_DATA = ERROR_BASE + 2;
        public const int ERROR_BIND_REJECTED = ERROR_BASE + 3;
        public const int ERROR_PROCESSING_DATA = ERROR_BASE + 4;
        /// <summary>
        /// Offset 5 is skipped: 5705 has no text here, yet IsError still counts it.
        /// </summary>
        public const int ERROR_CANNOT_CONNECT = ERROR_BASE + 6;
        public const int ERROR_CANNOT_SEND = ERROR_BASE + 7;

        /// <summary>
        /// No warning codes are declared, but 5710 still closes the error range and opens the
        /// warning range.
        /// </summary>
        private const int WARN_BASE = ERROR_BASE + 10;

        private const int INFO_BASE = ERROR_BASE + 20;
        public const int INFO_CONNECTION_ESTABLISHED = INFO_BASE + 1;
        public const int INFO_CONNECTION_TERMINATED = INFO_BASE + 2;
        public const int INFO_BOUND = INFO_BASE + 3;
        public const int INFO_UNBOUND = INFO_BASE + 4;
        public const int INFO_MESSAGE_SENT = INFO_BASE + 5;

        public OzError(OzLogger defaultLogger) : base(defaultLogger)
        {
        }

        /// <summary>
        /// Example: 5707 (ERROR_CANNOT_SEND) gets the send text; 5700, 5726 or any code of another
        /// range falls to the default empty string.
        /// </summary>
        public override string GetMessageDescr(int errorcode, string paramsUrl)
        {
            switch (errorcode)
            {
                case ERROR_HANDSHAKE_TIMEOUT:
                    return "No answer to the last handshake (enquire link). Closing the connection.";
                case ERROR_EMPTY_DATA:
                    return "Empty data received from the USSD server. Ignored.";
                case ERROR_BIND_REJECTED:
                    return "The USSD server rejected the login (bind). Disconnecting.";
                case ERROR_PROCESSING_DATA:
                    return "Cannot process the data received from the USSD server. [MSG]";
                case ERROR_CANNOT_CONNECT:
                    return "Cannot connect to the USSD server. [MSG]";
                case ERROR_CANNOT_SEND:
                    return "Cannot send the USSD message. [MSG]";
                case INFO_CONNECTION_ESTABLISHED:
                    return "Connection established. [MSG]";
                case INFO_CONNECTION_TERMINATED:
                    return "Connection terminated. [MSG]";
                case INFO_BOUND:
                    return "Logged in (bound) to the USSD server.";
                case INFO_UNBOUND:
                    return "Logged out (unbound) from the USSD server.";
                case INFO_MESSAGE_SENT:
                    return "USSD message sent (receiver;text): [MSG]";
                default:
                    return "";
            }
        }

        public override bool IsError(int errorCode)
        {
            // Half-open range: 5709 is an error, 5710 is not.
            return errorCode >= ERROR_BASE && errorCode < WARN_BASE;
        }

        public override bool IsWarning(int errorCode)
        {
            return errorCode >= WARN_BASE && errorCode < INFO_BASE;
        }

        public override bool IsInfo(int errorCode)
        {
            // No upper bound: 5725 and also 9000 count as information; codes below 5700 are none
            // of the three.
            return errorCode >= INFO_BASE;
        }
    }
}
