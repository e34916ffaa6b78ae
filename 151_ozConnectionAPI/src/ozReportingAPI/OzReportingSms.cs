/*
 * Plain data holder for one envelope passed to the reporting events; both times start at
 * construction, and every string but MessageType starts empty.
 */
using System;

namespace ozReportingAPI {

    // A message (envelope) as a reporting module sees it.
    public class OzReportingSms {
        public DateTime SentTime = DateTime.Now, ReceivedTime = DateTime.Now;
        public string MessageId = "", MessageType = "SMS:TEXT";
        public string Sender = "", Receiver = "", MessageData = "";
        public string OperatorNames = "";
        public string CallbackId = "";
        public string Tag = "";
        public string ErrorMessage = "";
    }
}
