/*
 * Maps this driver's numeric codes to message templates and sorts them into classes for the
 * OzErrorLog base. Codes from 5800 up to but not including 5820 are errors, codes from 5820 upward
 * are info, and no code is a warning. Main creates one instance with the server's logger and
 * passes these constants to Report together with a "MSG" value.
 */
using CyneTra;

namespace ozDrvTropo
{
    /// <summary>
    /// Retrieve error descriptions for the error codes
    /// </summary>

    internal class OzError : OzErrorLog
    {
        // Error codes. They should have uniqe error numbers

        /// <summary>
        /// Base number for error codes
        /// </summary>
        private const int ERROR_BASE = 5800;

        /// <summary>
        /// Http server start fail
        /// </summary>
        public const int ERROR_HTTPSERVERSTARTFAILED = ERROR_BASE+1;

        /// <summary>
        /// Http server stopping failed
        /// </summary>
        public const int ERROR_HTTPSERVERSTOPFAILED = ERROR_BASE+2;

        /// <summary>
        /// Missing connection parameters
        /// </summary>
        public const int ERROR_MISSINGPARAMS = ERROR_BASE+3;

        /// <summary>
        /// Invalid message type to send
        /// </summary>
        public const int ERROR_INVALIDMESSAGETYPE = ERROR_BASE+4;

        /// <summary>
        /// Error while sending message
        /// </summary>
        public const int ERROR_ERRORWHILESENDING = ERROR_BASE+5;

        /// <summary>
        /// Unknown or negative response
        /// </summary>
        public const int ERROR_UNKNOWNORNEGATIVERESP = ERROR_BASE + 6;

        /// <summary>
        /// Error while receiving message
        /// </summary>
        public const int ERROR_ERRORWHILERECEIVING = ERROR_BASE + 7;

        /// <summary>
        /// Base value for Info messages in this system
        /// </summary>
        private const int INFO_BASE = 5820;

        /// <summary>
        /// Webserver has been started
        /// </summary>
        public const int INFO_HTTPSERVERSTARTED = INFO_BASE+1;

        /// <summary>
        /// Message sent
        /// </summary>
        public const int INFO_MESSAGESENT = INFO_BASE+2;

        /// <summary>
        /// Message received
        /// </summary>
        public const int INFO_MESSAGERECEIVED = INFO_BASE + 3;

        /// <summary>
        /// Forwards the logger to OzErrorLog and keeps no state of its own.
        /// </summary>
        public OzError(OzLogger defaultLogger):base(defaultLogger)
        {
            
        }

        #region OzErrorLog implementation
        /// <summary>
        /// Every template except the missing-parameters one carries the [MSG] token, which matches
        /// the "MSG" name that Main passes to Report; codes with no case here map to the empty
        /// string.
        /// </summary>
        public override string GetMessageDescr(int errorcode, string paramsUrl)
        {
            switch (errorcode)
            {
                case ERROR_HTTPSERVERSTARTFAILED:
                    return @"Error occured while starting the webserver: [MSG]. Please change the web server URL in the config form and reconnect the provider.";
                case ERROR_HTTPSERVERSTOPFAILED:
                    return @"Error occured while stopping the webserver: [MSG].";
                case ERROR_MISSINGPARAMS:
                    return @"Cannot start connection: there are missing parameters on the configuration form. Please specify all connection parameters and reconnect.";
                case ERROR_INVALIDMESSAGETYPE:
                    return @"Error occured while sending the message: [MSG] messagetype is not supported. Use messagetype 'SMS:TEXT'.";
                case ERROR_ERRORWHILESENDING:
                    return @"Error occured while sending the message: [MSG]. The message sending failed.";
                case ERROR_UNKNOWNORNEGATIVERESP:
                    return @"Unknown or negative response received for the outbound message: [MSG]. Message not sent.";
                case ERROR_ERRORWHILERECEIVING:
                    return @"Error occured while receiving an incoming message: [MSG]. Message not received.";
                //Info messages
                case INFO_HTTPSERVERSTARTED:
                    return @"Web server has successfully been started and is listening on [MSG].";
                case INFO_MESSAGESENT:
                    return @"Message has successfully been sent. Response received: [MSG]";
                case INFO_MESSAGERECEIVED:
                    return @"An incoming message has been received: [MSG]";
                default:
                    return "";
            }
        }

        public override bool IsError(int errorCode)
        {
            // The range is half-open, so 5800 through 5819 are errors. ERROR_UNKNOWNORNEGATIVERESP
            // is 5800 + 6 = 5806 and falls inside it, while INFO_MESSAGESENT at 5822 does not. The
            // non-short-circuit & evaluates both comparisons, which gives the same result for
            // plain bool tests.
            if ((errorCode >= ERROR_BASE) & (errorCode < INFO_BASE))
                return true;

            else
                return false;
        }
        public override bool IsWarning(int errorCode)
        {
            return false;
        }
        public override bool IsInfo(int errorCode)
        {
            // There is no upper bound, so every code at or above 5820 counts as info, including
            // codes with no template; codes below 5800 are neither error nor info.
            if (errorCode >= INFO_BASE)
                return true;

            else
                return false;
        }
        #endregion
    }
}
