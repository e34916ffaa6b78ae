/*
 * Supplies the texts for the MM4 connection's log codes and sorts each code into error, warning or
 * info by numeric range for the OzErrorLog base class.
 */
using CyneTra;

namespace dorlaNex
{
    /// <summary>
    /// Error, warning and information texts of the MM4 connection. Errors are 4880-4889,
    /// warnings 4890-4894, information from 4895.
    /// </summary>
    internal class OzError : OzErrorLog
    {
        private const int ERROR_BASE = 4880;
        public const int ERROR_SUBMIT = ERROR_BASE + 1;
        public const int ERROR_UNKNOWN_RESPONSE = ERROR_BASE + 4;
        public const int ERROR_SOCKET_SEND = ERROR_BASE + 6;
        public const int ERROR_SOCKET_RECEIVE = ERROR_BASE + 7;
        public const int ERROR_SOCKET = ERROR_BASE + 8;

        /// <summary>
        /// WARN_BASE is 4890, so IsError accepts 4880 through 4889, for example 4886 for
        /// ERROR_SOCKET_SEND.
        /// </summary>
        private const int WARN_BASE = ERROR_BASE + 10;

        /// <summary>
        /// INFO_BASE is 4895, which closes the warning range at 4894.
        /// </summary>
        private const int INFO_BASE = ERROR_BASE + 15;
        /// <summary>
        /// INFO_SUBMIT_REJECTED is 4898, so IsInfo classifies it as information even though its
        /// text carries an error tag.
        /// </summary>
        public const int INFO_SUBMIT_REJECTED = ERROR_BASE + 18;
        public const int INFO_READ_REPLY = ERROR_BASE + 19;

        public OzError(OzLogger defaultLogger) : base(defaultLogger)
        {
        }

        public override string GetMessageDescr(int errorcode, string paramsUrl)
        {
            switch (errorcode)
            {
                case ERROR_SUBMIT:
                    return "Cannot submit the MMS message over MM4. [ERROR]";
                case ERROR_UNKNOWN_RESPONSE:
                    return "Unknown MM4 message type received. Ignored.";
                case ERROR_SOCKET_SEND:
                    return "Cannot send data to the MM4 server. [ERROR]";
                case ERROR_SOCKET_RECEIVE:
                    return "Cannot receive data from the MM4 server. [ERROR]";
                case ERROR_SOCKET:
                    return "MM4 connection error. [ERROR]";
                case INFO_SUBMIT_REJECTED:
                    return "The MM4 server rejected the message. [ERROR]";
                case INFO_READ_REPLY:
                    // The [MSGID] and [STATUS] placeholders are returned unchanged; this method
                    // does not fill them in.
                    return "Read reply report for message [MSGID]: [STATUS]";
                default:
                    // Codes without a text, including 4880 itself and every warning code, give an
                    // empty string.
                    return "";
            }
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
            // There is no upper limit, so any code from 4895 up, such as 9999, counts as
            // information, while codes below 4880 fall into none of the three classes.
            return errorCode >= INFO_BASE;
        }
    }
}
