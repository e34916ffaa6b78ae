/*
 * Keepalive PDU the client sends periodically; it carries only the next outgoing sequence number.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki")]
    internal class OzPDU_AndroidSMS_Keepalive : OzPDU_AndroidSMS
    {
        public const string ACTION = "keepalive";

        public OzPDU_AndroidSMS_Keepalive() : base(ACTION)
        {
        }

        public override string ToString()
        {
            return "Keepalive; Sequence: " + Sequence;
        }
    }
}
