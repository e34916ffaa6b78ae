/*
 * An SMS in either direction: the client sends it for outgoing messages and receives it for
 * incoming ones.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki")]
    internal class OzPDU_AndroidSMS_SMS : OzPDU_AndroidSMS
    {
        public const string ACTION = "sms";

        /// <summary>
        /// For outgoing SMS this is a fresh GUID string that keys the pending-message store until
        /// the matching sms_resp arrives.
        /// </summary>
        [DataMember]
        [JsonProperty("messageid", Required = Required.Always)]
        public string MessageID { get; set; }

        [DataMember]
        [JsonProperty("originator", Required = Required.Always)]
        public string Originator { get; set; }

        [DataMember]
        [JsonProperty("recipient", Required = Required.Always)]
        public string Recipient { get; set; }

        [DataMember]
        [JsonProperty("payload", Required = Required.Always)]
        public string Payload { get; set; }

        public OzPDU_AndroidSMS_SMS() : base(ACTION)
        {
        }

        public override string ToString()
        {
            return "SMS; Sequence: " + Sequence + "; Message ID: " + MessageID + "; Originator: " + Originator + "; Recipient: " + Recipient + "; Payload: " + Payload;
        }
    }
}
