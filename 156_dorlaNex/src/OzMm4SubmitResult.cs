/*
 * Describes the outcome of sending one submission; ReportSubmitError treats a non-blank
 * ErrorMessage as failure.
 */
using ozConnectionAPI;
using System;

namespace dorlaNex
{
    class OzMm4SubmitResult
    {
        public OzConnectionSMS Sms;
        public String ErrorMessage;
        public Exception ExceptionObject;

        public OzMm4SubmitResult(OzConnectionSMS sms)
        {
            Sms = sms;
        }
    }
}
