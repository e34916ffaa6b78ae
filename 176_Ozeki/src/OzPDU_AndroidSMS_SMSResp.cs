/*
 * Answer to an sms PDU, sent by either side.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki")]
    internal class OzPDU_AndroidSMS_SMSResp : OzPDU_AndroidSMS
    {
        public const string ACTION = "sms_resp";

        /// <summary>
        /// Carries the MessageID of the SMS it answers; for outgoing SMS it is the key used to find
        /// the waiting delivery task.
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

        public OzPDU_AndroidSMS_SMSResp() : base(ACTION)
        {
        }

        public override string ToString()
        {
            return "SMS response; Sequence: " + Sequence + "; Message ID: " + MessageID + "; Status: " + Status + "; Error: " + ErrorMessage;
        }
    }
}
