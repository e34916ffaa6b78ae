/*
 * Maps numeric log codes to message prefixes. Errors, warnings and infos occupy blocks of ten
 * starting at 8000, 8010 and 8020. Main builds each log line by appending details such as the URL,
 * the reply text or the exception message to the returned prefix.
 */
namespace talsaLor
{
    class OzAppWcfError
    {
        /// <summary>
        /// Each block uses offsets from its start, so INFO_CONNECTED_TO is 8021. A tenth code in a
        /// block would reach the next block's base.
        /// </summary>
        private const int startErrorCode = 8000;
        private const int startWarningCode = 8010;
        private const int startInfoCode = 8020;

        //Errors
        public const int ERROR_COULD_NOT_CONNECT = startErrorCode + 1;

        public const int ERROR_CONNECTION_LOST = startErrorCode + 2;

        //Warnings
        public const int WARN_TYPED_MISSED_PARAMETER = startWarningCode + 1;

        //Info
        public const int INFO_CONNECTED_TO = startInfoCode + 1;
        public const int INFO_MESSAGE_NOT_SENT = startInfoCode + 2;
        public const int INFO_TRYING_SEND_MESSAGE = startInfoCode + 3;
        public const int INFO_RETURNED_MESSAGE = startInfoCode + 4;
        public const int INFO_MESSAGE_SENT_SUCCESS = startInfoCode + 5;
        /// <summary>
        /// Formats each result as category, code and text, for example "INFO 8021: Connected to ".
        /// The trailing space or colon lets the caller append its detail directly.
        /// </summary>
        public static string GetErrorMessage(int errorCode)
        {
            switch (errorCode)
            {
                ////////////////////////////////////////////
                /////              INFO's             /////
                ////////////////////////////////////////////
                case INFO_CONNECTED_TO:
                    return "INFO " + INFO_CONNECTED_TO + ": Connected to ";
                case INFO_MESSAGE_NOT_SENT:
                    return "INFO " + INFO_MESSAGE_NOT_SENT + ": Message hasn't been sent. ";
                case INFO_TRYING_SEND_MESSAGE:
                    return "INFO " + INFO_TRYING_SEND_MESSAGE + ": Sending message to WCFService: ";
                case INFO_MESSAGE_SENT_SUCCESS:
                    return "INFO " + INFO_MESSAGE_SENT_SUCCESS + ": Message sent successfully.";
                case INFO_RETURNED_MESSAGE:
                    return "INFO " + INFO_RETURNED_MESSAGE + ": Replied message: ";
                ////////////////////////////////////////////
                /////              WARN's             /////
                ////////////////////////////////////////////
                case WARN_TYPED_MISSED_PARAMETER:
                    return "WARNING " + WARN_TYPED_MISSED_PARAMETER +
                           ": You typed missed parameter, connection not created! You can add it in WCF service settings.";
                ////////////////////////////////////////////
                /////              ERROR's            /////
                ////////////////////////////////////////////
                case ERROR_COULD_NOT_CONNECT:
                    // The error prefixes carry no text of their own, because the exception message
                    // appended by the caller supplies the description.
                    return "ERROR " + ERROR_COULD_NOT_CONNECT + ": ";
                case ERROR_CONNECTION_LOST:
                    return "ERROR " + ERROR_CONNECTION_LOST + ": ";

                // An unmapped code yields "", so the log line contains only the appended detail.
                default:
                    return "";
            }
        }
    }
}
