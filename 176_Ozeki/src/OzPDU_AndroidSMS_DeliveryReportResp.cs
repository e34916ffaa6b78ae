/*
 * Client acknowledgement of a delivery report, built by createPDU_DeliveryReportResp.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki")]
    internal class OzPDU_AndroidSMS_DeliveryReportResp : OzPDU_AndroidSMS
    {
        public const string ACTION = "deliveryreport_resp";

        /// <summary>
        /// The reply copies the report's MessageID and sequence number; Status is ok, or error for
        /// a duplicate sequence.
        /// </summary>
        [DataMember]
        [JsonProperty("messageid", Required = Required.Always)]
        public string MessageID { get; set; }

        [DataMember]
        [JsonProperty("status", Required = Required.Always)]
        public string Status { get; set; }

        [DataMember]
        [JsonProperty("errormessage", Required = Required.Always)]
        public string ErrorMessage { get; set; }

        public OzPDU_AndroidSMS_DeliveryReportResp() : base(ACTION)
        {
        }

        public override string ToString()
        {
            return "Delivery report response; Sequence: " + Sequence + "; Message ID: " + MessageID + "; Status: " + Status + "; Error: " + ErrorMessage;
        }
    }
}
