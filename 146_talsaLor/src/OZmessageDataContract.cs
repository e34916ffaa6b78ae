/*
 * Declares the WCF contract used to forward messages: one request-reply operation carrying an
 * OZmessage each way. The namespaces must match the receiving service for the data to serialize.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace talsaLor
{
    // Define a service contract.
    [ServiceContract(Namespace = "http://www.smsgateway.example/")]
    public interface IWcfServiceForNg
    {
        /// <summary>
        /// Main logs a null return as no reply, and it still counts as a successful send.
        /// </summary>
        [OperationContract]
        OZmessage OnMessageReceived(OZmessage message);
    }

    // Define a data contract.
    [DataContract(Namespace = "http://www.smsgateway.example/")]
    public class OZmessage
    {
        [DataMember]
        public string MessageId { get; set; }
        [DataMember]
        public string Sender { get; set; }
        [DataMember]
        public string Recipient { get; set; }
        [DataMember]
        public string MessageData { get; set; }
        [DataMember]
        public string MessageType { get; set; }
    }
}
