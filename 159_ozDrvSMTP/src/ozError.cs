/*
 * Defines the SMTP driver's numeric log codes and classifies them by range on top of OzErrorLog.
 * GetMessageDescr maps each code to a message template with bracketed tokens such as [MSG]. The
 * three Is* checks sort any code into error, warning or info by comparing it with the range bases.
 */
using System.Runtime;
using System.Windows.Forms;

using ozConnectionAPI;
using CyneTra;
using System.Net.Mail;


namespace ozDrvSMTP
{
    class ozError : OzErrorLog
    {
        private const int ERROR_BASE = 4800; 
        public const int ERROR_SMTP_CANNOTCONNECT = ERROR_BASE + 1;

        /// <summary>
        /// Each class spans five codes: errors 4800–4804, warnings 4805–4809, so
        /// WARN_UNSUPPORTED_CHARSET is 4806.
        /// </summary>
        private const int WARN_BASE = ERROR_BASE + 5;
        public const int WARN_UNSUPPORTED_CHARSET = WARN_BASE + 1;        

        /// <summary>
        /// Info starts at 4810, so INFO_SMTP_SENDINGMESSAGE is 4811.
        /// </summary>
        private const int INFO_BASE = WARN_BASE + 5;
        public const int INFO_SMTP_SENDINGMESSAGE = INFO_BASE + 1;


        public ozError(OzLogger defaultLogger)
            : base(defaultLogger)
        {}

        public override string GetMessageDescr(int errorcode, string paramsUrl)
        {
            switch (errorcode)
            {
                case ERROR_SMTP_CANNOTCONNECT:
                    return "Cannot connect to SMTP server. [MSG]";
                case WARN_UNSUPPORTED_CHARSET:
                    return "Unsupported characters set. [CHARSET]";
                case INFO_SMTP_SENDINGMESSAGE:
                    return "Sending E-mail message through SMTP server [SMTPINFO]. Mail data: [MAILINFO].";
            }
            // Codes with no case, including each base value itself, get an empty description.
            return "";
        }  

        public override bool IsError(int errorCode)
        {
            if ((errorCode >= ERROR_BASE) && (errorCode < WARN_BASE))
                return true;
            return false;
        }

        public override bool IsWarning(int errorCode)
        {
            if ((errorCode >= WARN_BASE) && (errorCode < INFO_BASE))
                return true;
            return false;
        }

        public override bool IsInfo(int errorCode)
        {
            // No upper bound, so any code from 4810 upward counts as info.
            if ((errorCode >= INFO_BASE))
                return true;
            return false;
        }
    }
}
