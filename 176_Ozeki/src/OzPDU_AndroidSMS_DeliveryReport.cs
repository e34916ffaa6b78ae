/*
 * Server-to-client report of the final outcome of a previously sent SMS, matched by its messageid.
 * OzP_AndroidSMS acknowledges it with a deliveryreport_resp and turns it into a tagged incoming
 * message. Every property is Required.Always, so Json.NET rejects a report missing any of them.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki")]
    internal class OzPDU_AndroidSMS_DeliveryReport : OzPDU_AndroidSMS
    {
        public const string ACTION = "deliveryreport";

        [DataMember]
        [JsonProperty("messageid", Required = Required.Always)]
        public string MessageID { get; set; }

        /// <summary>
        /// createDeliveryReport converts values above zero with OzDateTime.UnixToDateTime and maps
        /// zero or less to DateTime.MinValue; the delivery timestamp is treated the same way.
        /// </summary>
        [DataMember]
        [JsonProperty("submitdatetimestamp", Required = Required.Always)]
        public long SubmitDateTimestamp { get; set; }
        
        [DataMember]
        [JsonProperty("deliverydatetimestamp", Required = Required.Always)]
        public long DeliveryDateTimestamp { get; set; }
        
        [DataMember]
        [JsonProperty("originator", Required = Required.Always)]
        public string Originator { get; set; }
        
        [DataMember]
        [JsonProperty("recipient", Required = Required.Always)]
        public string Recipient { get; set; }
        
        /// <summary>
        /// Only the exact string ok becomes Delivered in createDeliveryReport; any other value
        /// becomes NotDelivered.
        /// </summary>
        [DataMember]
        [JsonProperty("status", Required = Required.Always)]
        public string Status { get; set; }
        
        [DataMember]
        [JsonProperty("errormessage", Required = Required.Always)]
        public string ErrorMessage { get; set; }

        public OzPDU_AndroidSMS_DeliveryReport() : base(ACTION)
        {
        }

        public override string ToString()
        {
            return "Delivery report; Sequence: " + Sequence + "; Message ID: " + MessageID + "; Submit date timestamp: " + SubmitDateTimestamp + "; Delivery date timestamp: " + DeliveryDateTimestamp + "; Originator: " + Originator + "; Recipient: " + Recipient
                + "; Status: " + Status + "; Error: " + ErrorMessage;
        }
    }
}
