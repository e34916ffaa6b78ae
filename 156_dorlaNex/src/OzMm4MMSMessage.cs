/*
 * Carries one outgoing MM4 text with its SMTP sender and recipient. Submissions take both from the
 * sms and may add an error callback, while acknowledgements pass them directly and leave Sms and
 * OnError null.
 */
using ozConnectionAPI;
using System;
using System.Linq;

namespace dorlaNex
{
    internal class OzMm4MMSMessage
    {
        public String FullMessage;
        public OzConnectionSMS Sms;
        public Action<OzMm4SubmitResult> OnError;
        public String From;
        public String To;

        // For SMTP submit
        public OzMm4MMSMessage(String fullMessage, OzConnectionSMS sms, Action<OzMm4SubmitResult> onError = null)
        {
            FullMessage = fullMessage;
            Sms = sms;
            OnError = onError;
            From = sms.Sender;
            To = sms.Receiver;
        }

        // For acknowledgments
        public OzMm4MMSMessage(String fullMessage, String from, String to)
        {
            FullMessage = fullMessage;
            From = from;
            To = to;
        }
    }
}
