/*
 * Defines this connection's numeric message codes in three ranges (errors, warnings, infos), each
 * built as a base plus an offset. GetMessageDescr turns a code into its English template text.
 * IsError, IsWarning and IsInfo override OzErrorLog and classify a code only by the numeric range
 * it falls in, not by the switch. The logger given to the constructor is passed straight to the
 * base class.
 */
using CyneTra;

namespace prireFen
{
    public class OzError : OzErrorLog
    {
        /// <summary>
        /// Error codes are 4891 to 4895, but IsError counts any code from 4890 up to 4897 as an
        /// error.
        /// </summary>
        private const int ERROR_BASE = 4890;
        public const int ERROR_VIP_NOTACCEPTED = (ERROR_BASE + 1);
        public const int ERROR_VIP_NOTIFICATIONSERVER_CANNOTSTART = (ERROR_BASE + 2);
        public const int ERROR_VIP_CANNOTADDCGI = (ERROR_BASE + 3);
        public const int ERROR_VIP_WEBSERVER = (ERROR_BASE + 4);
        public const int ERROR_VIP_INVALIDURLEND = (ERROR_BASE + 5);

        /// <summary>
        /// Warning codes are 4899 to 4902, and IsWarning accepts 4898 through WARN_TMO_SMSCERROR
        /// (4902).
        /// </summary>
        private const int WARN_BASE = 4898;
        public const int WARN_VIP_STATUSPOLL = (WARN_BASE + 1);
        public const int WARN_VIP_STATUSEMPTY = (WARN_BASE + 2);
        public const int WARN_VIP_INVALIDMESSAGE_RECEIVED = (WARN_BASE + 3);
        public const int WARN_TMO_SMSCERROR = (WARN_BASE + 4); 

        /// <summary>
        /// INFO_BASE equals WARN_TMO_SMSCERROR (4902), so info codes start at 4903 and IsInfo's
        /// "above 4902" test keeps them apart from the warnings.
        /// </summary>
        private const int INFO_BASE = 4902;
        public const int INFO_VIP_MESSAGEREMOVED_TIMEOUT = (INFO_BASE + 1);
        public const int INFO_VIP_QUERY_STATUS = (INFO_BASE + 2);
        public const int INFO_VIP_DELIVERY_PENDING = (INFO_BASE + 3);
        public const int INFO_VIP_PREREQUISITES = (INFO_BASE + 4);
        public const int INFO_VIP_INBOUNDMESSAGE =(INFO_BASE + 5); 

        public OzError(OzLogger defaultLogger)
            : base(defaultLogger)
        {
        }

        /// <summary>
        /// Returns the template for a code, leaving bracketed tokens such as [MSG] or [MSGID] as
        /// they are. Any code without a case returns an empty string.
        /// </summary>
        public override string GetMessageDescr(int errorcode, string paramsUrl)
        {
            switch (errorcode)
            {
                case WARN_TMO_SMSCERROR:
                    return "SMSC returned the followign response: [MSG]";
                case WARN_VIP_INVALIDMESSAGE_RECEIVED:
                    return "Error while processing incoming messages. [MSG]";
                case ERROR_VIP_INVALIDURLEND:
                    return "Invalid URL. It does not end with .asmx. [URL]";
                case INFO_VIP_PREREQUISITES:
                    return "Microsoft Web Services Enhancements 2.0 Service Pack 3 must be installed on your system to have this connection working";
                case ERROR_VIP_WEBSERVER:
                    return "Cannot serve HTTP request. [MSG]";
                case ERROR_VIP_CANNOTADDCGI:
                    return "Cannot add extension dll [PATH] to WWW root directory. [MSG]";
                case ERROR_VIP_NOTIFICATIONSERVER_CANNOTSTART:
                    return "Cannot start notification server to accept incoming messages. [MSG]";
                case ERROR_VIP_NOTACCEPTED:
                    return "Cannnot submit message. [MSG]";
                case WARN_VIP_STATUSPOLL:
                    return "Cannot download status information for message [MSGID]. [MSG]";
                case WARN_VIP_STATUSEMPTY:
                    return "Empty status information received for message [MSGID].";
                case INFO_VIP_MESSAGEREMOVED_TIMEOUT:
                    return "Message ID removed from status polling. No final status has been received and the message has expired. [MSGID]";
                case INFO_VIP_QUERY_STATUS:
                    return "Downloading status information for message [MSGID].";
                case INFO_VIP_DELIVERY_PENDING:
                    return "Final status information is not yet available for message [MSGID]. Temporary status: [MSG]";
                case INFO_VIP_INBOUNDMESSAGE:
                    return "Webservice request received for inbound message. [MSG]";
                default:
                    return "";

            }
        }

        public override bool IsError(int errorCode)
        {
            // Example: 4895 passes, while 4899 fails because it is not below WARN_BASE (4898).
            if (errorCode >= ERROR_BASE && errorCode < WARN_BASE)
                return true;
            return false;
        }

        public override bool IsWarning(int errorCode)
        {
            if (errorCode >= WARN_BASE && errorCode <= WARN_TMO_SMSCERROR)
                return true;
            return false;
        }

        public override bool IsInfo(int errorCode)
        {
            // Every code above 4902 counts as info, even one with no template such as 5000, which
            // GetMessageDescr maps to an empty string.
            if (errorCode > WARN_TMO_SMSCERROR)
                return true;
            return false;
        }
    }
}
