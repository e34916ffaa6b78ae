/*
 * Server answer to the login PDU.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki")]
    internal class OzPDU_AndroidSMS_LoginResp : OzPDU_AndroidSMS
    {
        public const string ACTION = "login_resp";

        /// <summary>
        /// handleLoginResponse treats only the exact string ok as success; any other value
        /// disconnects and logs ErrorMessage.
        /// </summary>
        [DataMember]
        [JsonProperty("status", Required = Required.Always)]
        public string Status { get; set; }

        [DataMember]
        [JsonProperty("errormessage", Required = Required.Always)]
        public string ErrorMessage { get; set; }

        public OzPDU_AndroidSMS_LoginResp() : base(ACTION)
        {
        }

        public override string ToString()
        {
            return "Login response; Sequence: " + Sequence + "; Status: " + Status + "; Error: " + ErrorMessage;
        }
    }
}
