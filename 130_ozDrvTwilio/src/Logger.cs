/*
 * Maps this driver's numeric log codes to message templates and sorts each code into error,
 * warning or info by numeric range, so the base error log can word and rank what Main reports. The
 * bracketed placeholders in the templates, such as [MSG], [MINFO], [MSGID] and [STATUS], match the
 * keys that Main passes to Report beside each code.
 */
namespace ozDrvTwilio
{
    class Logger : CyneTra.OzErrorLog
    {
        /// <summary>
        /// Lower bound of the error range. IsError has no upper limit, so any code from 4950 up,
        /// such as 4951 or 4952, is an error.
        /// </summary>
        private const int ERROR_BASE = 4950;
        public const int ERROR_TWILIO_SENDING = 4951;
        public const int ERROR_TWILIO_REQUESTPROCESS = 4952;

        /// <summary>
        /// Warnings run from this base up to, but not including, INFO_BASE, which is 4898 to 4901.
        /// A code below 4898 falls in none of the three ranges.
        /// </summary>
        private const int WARN_BASE = 4898;
        public const int WARN_DRIVER_CANNOTCONNECT_UNCONFIGURED = 4899;
        public const int WARN_VIP_STATUSEMPTY = 4900;
        public const int WARN_VIP_INVALIDMESSAGE_RECEIVED = 4901;
        public const int WARN_TMO_SMSCERROR = 4902;

        /// <summary>
        /// Start of the info range, which runs to just below ERROR_BASE (4902 to 4949) and covers
        /// the codes 4903 to 4908.
        /// </summary>
        private const int INFO_BASE = 4902;
        public const int INFO_TWILIO_CONNECTION_FAILED = 4903;
        public const int INFO_TWILIO_NOT_SUPPORTED_TYPE = 4904;
        public const int INFO_TWILIO_DELIVERY_PENDING = 4905;
        public const int INFO_TWILIO_INBOUNDMESSAGE_NOT_SMS = 4906;
        public const int INFO_DISCONNECT = 4907;
        public const int INFO_TWILIO_WEBSERVERSTART_FAILED = 4908;

        public Logger(CyneTra.OzLogger defaultLogger)
            : base(defaultLogger)
        {

        }

        /// <summary>
        /// Returns the template for a code. The placeholders use the same keys Main gives Report,
        /// e.g. Report(INFO_TWILIO_DELIVERY_PENDING, "MSGID", id, "STATUS", status). Any code
        /// without a case, WARN_TMO_SMSCERROR included, falls through to the empty string.
        /// </summary>
        override public string GetMessageDescr(int errorcode, string paramsUrl)
        {
            switch (errorcode)
            {
                case WARN_VIP_INVALIDMESSAGE_RECEIVED:
                    return "Error while processing incoming messages. [MSG]";

                case ERROR_TWILIO_SENDING:
                    return "Error while sending outgoing message. Error Message: '[MSG]' More info: '[MINFO]'";

                case WARN_DRIVER_CANNOTCONNECT_UNCONFIGURED:
                    return "Cannot connect with default parameters. Please configure this connection first!";

                case WARN_VIP_STATUSEMPTY:
                    return "Empty status information received for message [MSGID].";

                case INFO_TWILIO_CONNECTION_FAILED:
                    return "Cannot connect to your Twilio account. Message: '[MSG]' More info: '[MINFO]'";

                case INFO_TWILIO_NOT_SUPPORTED_TYPE:
                    return "Trying to send an envelope what not supported by Twilio. Only supported type is sms text that contains maximum 160 characters.";

                case INFO_TWILIO_DELIVERY_PENDING:
                    return "Message '[MSGID]' is accepted by Twilio. Message status: [STATUS]";

                case INFO_TWILIO_INBOUNDMESSAGE_NOT_SMS:
                    return "Web Service request received, but without the required format for incoming messages. ([MSG])";

                case INFO_TWILIO_WEBSERVERSTART_FAILED:
                    return "Webserver cannot start. Error: [MSG]";

                case INFO_DISCONNECT:
                    return "Disconnect.";

                case ERROR_TWILIO_REQUESTPROCESS:
                    return "Error while trying to process incoming request. Execption message: '[MSG]'";
            }

            return "";

        }

        /// <summary>
        /// True for every code from 4950 upward: 4952 is an error, 4908 is not.
        /// </summary>
        override public bool IsError(int errorCode)
        {
            if (errorCode >= ERROR_BASE)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Half-open range from WARN_BASE to INFO_BASE: 4901 is a warning, 4902 is not.
        /// </summary>
        override public bool IsWarning(int errorCode)
        {
            if (errorCode >= WARN_BASE && errorCode < INFO_BASE)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Half-open range from INFO_BASE to ERROR_BASE: 4905 is info, while 4950 belongs to
        /// IsError instead.
        /// </summary>
        override public bool IsInfo(int errorCode)
        {
            if (errorCode >= INFO_BASE && errorCode < ERROR_BASE)
                return true;
            else
                return false;
        }


    }
}
