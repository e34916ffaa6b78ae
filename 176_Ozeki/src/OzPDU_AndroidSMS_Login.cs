/*
 * First PDU sent after connecting, carrying the credentials from the layer's configuration and a
 * product identifier.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki")]
    internal class OzPDU_AndroidSMS_Login : OzPDU_AndroidSMS
    {
        public const string ACTION = "login";

        [DataMember]
        [JsonProperty("username", Required = Required.Always)]
        public string Username { get; set; }

        [DataMember]
        [JsonProperty("password", Required = Required.Always)]
        public string Password { get; set; }

        [DataMember]
        [JsonProperty("system", Required = Required.Always)]
        public string System { get; set; }

        public OzPDU_AndroidSMS_Login() : base(ACTION)
        {
        }

        /// <summary>
        /// The password is replaced with asterisks here, so printing the PDU never shows it.
        /// </summary>
        public override string ToString()
        {
            return "Login; Sequence: " + Sequence + "; Username: " + Username + "; Password: ***; System: " + System;
        }
    }
}
