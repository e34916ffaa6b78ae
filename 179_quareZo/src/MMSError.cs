/*
 * Defines numeric codes for WSP, WDP and WTP failures, warnings and notices in the 4300–4399 band,
 * and extends a base error log so it can classify these codes and produce their message text. The
 * three category checks split the band at the base constants and pass any code outside their slice
 * to the base class. GetMessageDescr maps each known code to a message template and defers every
 * other code to the base.
 */
using System;
using CyneTra;

namespace quareZo {
    public class MMSError: OzErrorLog{
        /// <summary>
        /// The base constants bound each category: errors run from 4300 to 4349, warnings from 4350
        /// to 4379, and info from 4380. A new code must sit in the matching slice, or the category
        /// checks will classify it wrongly.
        /// </summary>
        public const int
        MMSERROR_BASE       = 4300,
        MMSWARNING_BASE     = 4350,
        MMSINFO_BASE        = 4380,
        MMSERROR_MAX        = 4399,
    
        ERROR_WSP_CANNOTCONNECT               = 4301,
        ERROR_WSP_UNKNOWN_CONNECTREPLY        = 4302,
        ERROR_WDP_CANNOTSEND                  = 4303,
        ERROR_WDP_CANNOTRECEIVE               = 4304,
        ERROR_WSP_CANNOTPARSEREDIRECTPDU      = 4305,
        ERROR_WSP_NORESPONSE                  = 4306, //Incomplete Response received also come under this Error
        ERROR_WSP_UNEXPECTEDRESPONSE          = 4307,
        ERROR_WSP_POSTRESPONSESTATUS          = 4308,
        
        WARN_WSP_NORESPONSE                   = 4351,
        WARN_WSP_CANNOTPARSE_CONNECTREPLY     = 4352,
        WARN_WTP_INVALID_TID                  = 4353,

        INFO_WSP_GENERALINFO                  = 4381;

        //Constructor
        public MMSError(OzLogger defaultLogger): base(defaultLogger){
        }
    
        public override Boolean IsError(int errorCode) {
            // For example, 4306 passes both bounds and returns true, while 4351 fails the upper
            // bound and is passed to the base class.
            if ( (errorCode >= MMSERROR_BASE) & (errorCode < MMSWARNING_BASE) )
                return true;
            else
                return base.IsError(errorCode);
        }
        public override Boolean IsWarning (int errorCode) {
            if ( (errorCode >= MMSWARNING_BASE) & (errorCode < MMSINFO_BASE) )
                return true;
            else
                return base.IsWarning(errorCode);
        }
        public override Boolean IsInfo (int errorCode) {
            // The upper bound is exclusive, so 4381 counts as info here but 4399 itself falls
            // through to the base class.
            if ( (errorCode >= MMSINFO_BASE) & (errorCode < MMSERROR_MAX) )
                return true;
            else
                return base.IsInfo(errorCode);
        }
        /// <summary>
        /// paramsUrl is only passed on to the base for codes not handled here. Bracketed tokens
        /// such as [MSG], [PDU] and [TID] stay in the returned text unchanged.
        /// </summary>
        public override string GetMessageDescr(int errorcode, string paramsUrl) {
            string msg = "";
            switch (errorcode) {
                case ERROR_WSP_POSTRESPONSESTATUS:
                    msg = "Unexpected WSP post response status. [MSG]";
                    break;
                   
                case ERROR_WSP_UNEXPECTEDRESPONSE:
                    msg = "Unexpected WSP response received. [MSG]";
                    break;

                case ERROR_WSP_NORESPONSE:
                    msg = "No response / incomplete response received for WSP request.";
                    break;

                case ERROR_WSP_CANNOTPARSEREDIRECTPDU:
                    msg = "Cannot parse WSP redirect PDU. [PDU] [MSG]";
                    break;
                    
                case ERROR_WSP_CANNOTCONNECT:
                    msg = "Cannot open WSP connection to WAP gateway. [MSG]";
                    break;

                case WARN_WSP_NORESPONSE:
                    msg = "No response received from WAP gateway.";
                    break;

                case ERROR_WSP_UNKNOWN_CONNECTREPLY:
                    msg = "Unknown WSP connect reply. [PDU]";
                    break;

                case ERROR_WDP_CANNOTSEND:
                    msg = "Cannot send WDP packet. [MSG]";
                    break;

                case ERROR_WDP_CANNOTRECEIVE:
                    msg = "Cannot receive WDP packet. [MSG]";
                    break;

                case WARN_WSP_CANNOTPARSE_CONNECTREPLY:
                    msg = "Cannot parse WSP connect reply. [PDU]";
                    break;

                case INFO_WSP_GENERALINFO:
                    msg = "WSP information: [MSG]";
                    break;

                case WARN_WTP_INVALID_TID:
                    msg = "Unexpected transaction ID. Might be some leftover data from previous transaction.[TID]";
                    break;

                // Any code without its own case, including the band constants such as 4300, goes
                // to the base lookup.
                default:
                    msg = base.GetMessageDescr(errorcode, paramsUrl);
                    break;
            }
            return msg;
        }
    }
}
