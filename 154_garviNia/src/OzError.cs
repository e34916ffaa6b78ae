/*
 * Defines the numeric message codes for this service provider, maps each code to its text and
 * works out the kind of each code from the band it falls in. Every code is an offset from one of
 * three bases, so errors run from 5541 to 5556, warnings from 5581 to 5583 and information from
 * 5621 to 5625. IsError, IsWarning and IsInfo test those bands, and GetMessageDescr returns the
 * matching text. Most texts carry a bracketed [MSG] token, and one carries [MSGID], for the detail
 * reported with the message.
 */
using CyneTra;
using System.Linq;

namespace garviNia
{
    public class OzError : OzErrorLog
    {
        /// <summary>
        /// Passes the logger straight to OzErrorLog; this class keeps no instance state of its own,
        /// only constants.
        /// </summary>
        public OzError(OzLogger defaultLogger): base(defaultLogger)
        {
        }

        /// <summary>
        /// The error band runs from 5540 up to but not including WARN_BASE, so error codes can grow
        /// to 5579 before IsError stops recognizing them; any new error code must stay below the
        /// next base.
        /// </summary>
        private const int ERROR_BASE = 5540;
        /// <summary>
        /// Each code is its base plus an offset, here 5540 + 1 = 5541, so a base value itself is
        /// never used as a code.
        /// </summary>
        public const int GARVINIASP_ERROR_COULDNOTSTARTLISTENER = ERROR_BASE + 1;
        public const int GARVINIASP_ERROR_COULDNOTSTOPLISTENER = ERROR_BASE + 2;
        public const int GARVINIASP_ERROR_NONESCHEMASELECTED = ERROR_BASE + 3;
        public const int GARVINIASP_ERROR_ERRORWHILESENDING = ERROR_BASE + 4;
        public const int GARVINIASP_ERROR_PARSEORFAILERROR = ERROR_BASE + 5;
        public const int GARVINIASP_ERROR_BODYPARSINGFAILED = ERROR_BASE + 6;
        public const int GARVINIASP_ERROR_INCOMINGPARSINGFAILED = ERROR_BASE + 7;
        public const int GARVINIASP_ERROR_NOMMSATTACHMENT = ERROR_BASE + 8;
        public const int GARVINIASP_ERROR_HTTPHOSTCONFIG = ERROR_BASE + 9;
        public const int GARVINIASP_ERROR_ERRORWHILELOGIN = ERROR_BASE + 10;
        public const int GARVINIASP_ERROR_NOLOGINURL = ERROR_BASE + 11;
        public const int GARVINIASP_ERROR_NOPARAMETER = ERROR_BASE + 12;
        public const int GARVINIASP_ERROR_INVALIDMAPPING = ERROR_BASE + 13;
        public const int GARVINIASP_ERROR_ERRORWHILEBUILDING = ERROR_BASE + 14;
        public const int GARVINIASP_ERROR_RESTMISSINGACCOUNTLETTER = ERROR_BASE + 15;
        public const int GARVINIASP_ERROR_GALROTROWEB2SMSMISSINGPARAMETER = ERROR_BASE + 16;

        /// <summary>
        /// Warnings occupy 5580 to 5619; IsWarning uses this value and INFO_BASE as its two bounds.
        /// </summary>
        private const int WARN_BASE = 5580;
        /// <summary>
        /// This code is separate from the error of the same name: this one is 5581 and is classed
        /// as a warning, while the error is 5543.
        /// </summary>
        public const int GARVINIASP_WARN_NONESCHEMASELECTED = WARN_BASE + 1;
        public const int GARVINIASP_WARN_BASICAUTHNOCREDENTIAL = WARN_BASE + 2;
        public const int GARVINIASP_WARN_PROXYNOCREDENTIAL = WARN_BASE + 3;

        /// <summary>
        /// The info band has no upper bound: IsInfo accepts every code from 5620 upward, so a code
        /// above the listed ones still counts as info.
        /// </summary>
        private const int INFO_BASE = 5620;
        public const int GARVINIASP_INFO_LISTENERSTARTED = INFO_BASE + 1;
        public const int GARVINIASP_INFO_LISTENERSTOPPED = INFO_BASE + 2;
        public const int GARVINIASP_INFO_SENDINGSUCCESSFULL = INFO_BASE + 3;
        public const int GARVINIASP_INFO_ISSUEINGLOGIN = INFO_BASE + 4;
        public const int GARVINIASP_INFO_RECEIVED = INFO_BASE + 5;

        /// <summary>
        /// Chooses the text by code alone. A code that is not listed, including a bare base such as
        /// 5540, falls out of the switch and gets an empty string rather than null.
        /// </summary>
        public override string GetMessageDescr(int errorcode, string paramsUrl)
        {
            switch (errorcode)
            {
                case GARVINIASP_INFO_LISTENERSTARTED:
                    return "The listener has been started and is listening on [MSG].";
                case GARVINIASP_INFO_LISTENERSTOPPED:
                    return "The listener has been stopped.";
                case GARVINIASP_INFO_SENDINGSUCCESSFULL:
                    return "Message sending successfull. Message returned from Server: [MSG]";
                case GARVINIASP_INFO_ISSUEINGLOGIN:
                    return "Issueing login request to [MSG].";
                case GARVINIASP_INFO_RECEIVED:
                    return "[MSG]";
                case GARVINIASP_WARN_NONESCHEMASELECTED:
                    return "No template selected. The Service provider will not function without a template.";
                case GARVINIASP_WARN_BASICAUTHNOCREDENTIAL:
                    return "Basic authentication is selected but no username or password is given. Message sending will not function properly.";
                case GARVINIASP_WARN_PROXYNOCREDENTIAL:
                    return "A Proxy address has been configured but there are other necessary proxy credentials missing. Message sending will not function properly.";
                case GARVINIASP_ERROR_COULDNOTSTARTLISTENER:
                    return "Error occured while starting the HTTP listener: [MSG]. The listener will not function properly.";
                case GARVINIASP_ERROR_COULDNOTSTOPLISTENER:
                    return "Error occured while stopping the HTTP listener: [MSG].";
                case GARVINIASP_ERROR_NONESCHEMASELECTED:
                    return "No template selected, message sending cannot be performed.";
                case GARVINIASP_ERROR_ERRORWHILESENDING:
                    return "Error occured while sending the HTTP request: [MSG]. The message will not be sent.";
                case GARVINIASP_ERROR_PARSEORFAILERROR:
                    return "Message sending failed due to unknown response or response indicating send failure: [MSG]";
                case GARVINIASP_ERROR_BODYPARSINGFAILED:
                    return "Error occured while creating the body of the HTTP request: The request body is empty.";
                case GARVINIASP_ERROR_INCOMINGPARSINGFAILED:
                    return "Error occured while parsing the incoming request: [MSG]";
                case GARVINIASP_ERROR_NOMMSATTACHMENT:
                    return "No MMS Attachment found in the outgoing message. Sending aborted.";
                case GARVINIASP_ERROR_HTTPHOSTCONFIG:
                    return "Error occured during the configuration of the HTTP host: [MSG]. Message receiving will not work properly.";
                case GARVINIASP_ERROR_ERRORWHILELOGIN:
                    return "Error occured while issueing a login request to [MSGID]: [MSG]. Message sending might not work properly.";
                case GARVINIASP_ERROR_NOLOGINURL:
                    return "Could not issue a login request: No Login URL specified.";
                case GARVINIASP_ERROR_NOPARAMETER:
                    return "Mandatory parameters are missing from the parameter mapping. Please specify them using the configuration form. Missing parameter might be: [MSG]";
                case GARVINIASP_ERROR_INVALIDMAPPING:
                    return "The parameter mapping specified on the configuration form is invalid. Please use the syntax described on the configuration tab. Error: [MSG]";
                case GARVINIASP_ERROR_ERRORWHILEBUILDING:
                    return "Error occured while building the HTTP Request: [MSG].";
                case GARVINIASP_ERROR_RESTMISSINGACCOUNTLETTER:
                    return "No account letter found for Rest template, message sending cannot be performed. Please add an account letter line to the parameters tab page. For example: 'accountletter=A'";
                case GARVINIASP_ERROR_GALROTROWEB2SMSMISSINGPARAMETER:
                    return "No secret key or sender name found for GalrotroWeb2SMS template, message sending cannot be performed.Please add a secret key or sender name line to the parameters tab page.";
            }
            return "";
        }

        /// <summary>
        /// Example: 5545 gives true, while 5580 gives false because it is the warning base; any
        /// code below 5540 belongs to none of the three kinds.
        /// </summary>
        public override bool IsError(int errorCode)
        {
            return errorCode >= ERROR_BASE && errorCode < WARN_BASE;
        }

        /// <summary>
        /// The bare base 5620 also counts as info even though no message uses it.
        /// </summary>
        public override bool IsInfo(int errorCode)
        {
            return errorCode >= INFO_BASE;
        }

        /// <summary>
        /// Example: 5582 is a warning, but 5620 is not, because it starts the info band.
        /// </summary>
        public override bool IsWarning(int errorCode)
        {
            return errorCode >= WARN_BASE && errorCode < INFO_BASE;
        }
    }
}
