/*
 * Serializable message envelope whose properties have private setters, so outside code fills it
 * only through the constructor or through deserialization, which DataContractSerializer can
 * perform on private setters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaRix
{
    [DataContract(Namespace = "http://www.ozekisms.com")]
    public class OzWsEnvelope
    {
        [DataMember]
        public string Recipient { get; private set; }

        [DataMember]
        public string Originator { get; private set; }

        [DataMember]
        public string MessageData { get; private set; }

        [DataMember]
        public string MessageType { get; private set; }

        [DataMember]
        public string Provider { get; private set; }

        [DataMember]
        public string MessageId { get; private set; }

        [DataMember]
        public string CallbackId { get; private set; }

        [DataMember]
        public DateTime CreateTime { get; private set; }

        [DataMember]
        public DateTime SentTime { get; private set; }

        [DataMember]
        public DateTime ReceivedTime { get; private set; }
        
        [DataMember]
        public int ErrorCode { get; private set; }

        [DataMember]
        public string ErrorMessage { get; private set; }

        [DataMember]
        public List<string> History { get; private set; }

        /// <summary>
        /// Leaves every property at its default: null strings, DateTime.MinValue times, a zero
        /// error code and a null History.
        /// </summary>
        public OzWsEnvelope(){}

        /// <summary>
        /// Only recipient, originator and message data are required, and every other string
        /// defaults to "" except errorMessage. A time passed as null leaves DateTime.MinValue in
        /// place, so an unset time shows as that value.
        /// </summary>
        public OzWsEnvelope(string recipient, string originator, string messageData, string messageType = "", string provider = "", string messageId = "", string callbackId = "", 
            DateTime? createTime = null, DateTime? sentTime = null, DateTime? receivedTime = null, int errorCode = 0, string errorMessage = null, IEnumerable<string> history = null)
        {
            Recipient = recipient;
            Originator = originator;
            MessageData = messageData;
            MessageType = messageType;
            Provider = provider;
            MessageId = messageId;
            CallbackId = callbackId;

            if (createTime != null) CreateTime = createTime.Value;
            if (sentTime != null) SentTime = sentTime.Value;
            if (receivedTime != null) ReceivedTime = receivedTime.Value;

            ErrorCode = errorCode;
            if (errorMessage != null) ErrorMessage = errorMessage;

            // The sequence is copied into a new list, so later changes to the caller's list do not
            // reach the envelope; without a history argument, History stays null rather than
            // empty.
            if (history != null) History = new List<string>(history);
        }
    }
}
