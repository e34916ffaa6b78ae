/*
 * Base of every JSON PDU exchanged with the SMS server: each carries a sequence number and an
 * action string naming its kind.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki")]
    internal abstract class OzPDU_AndroidSMS
    {
        [DataMember]
        [JsonProperty("sequence", Required = Required.Always)]
        public ushort Sequence { get; set; }

        [DataMember]
        [JsonProperty("action", Required = Required.Always)]
        public string Action { get; set; }

        public OzPDU_AndroidSMS(string action)
        {
            Action = action;
        }
    }
}
