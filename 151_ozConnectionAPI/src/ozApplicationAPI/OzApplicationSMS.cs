using System;
using System.Collections.Generic;

namespace ozApplicationAPI {

    // A message as an application sees it: filled in by the host for received messages and
    // delivery events, filled in by the application for messages it sends.
    public class OzApplicationSMS {
        public DateTime SentTime = DateTime.Now, ReceivedTime = DateTime.Now;
        public string MessageId = "", MessageType = "SMS:TEXT";
        public string Sender = "", Receiver = "", MessageData = "";
        public string OperatorNames = "";
        public string CallbackId = "";
        public string Tag = "";
        public string Tag2 = "";
        public string ErrorMessage = "";

        public OzApplicationSMS() {
        }

        public OzApplicationSMS(string sender, string receiver, string messageData) {
            Sender = sender;
            Receiver = receiver;
            MessageData = messageData;
        }

        /// <summary>
        /// The first word of the message text as it was typed (the text up to the first space).
        /// </summary>
        public string GetKeyWord() {
            string data = MessageData ?? "";
            int i = data.IndexOf(' ');
            return i < 0 ? data : data.Substring(0, i);
        }

        public override string ToString() {
            return "{" + MessageType + "}{" + Sender + "}{" + Receiver + "}{" + MessageData + "}";
        }
    }
}
