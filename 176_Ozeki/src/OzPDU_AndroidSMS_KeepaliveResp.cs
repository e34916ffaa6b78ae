/*
 * Server answer to a keepalive; any one received counts as success, whatever its sequence.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki")]
    internal class OzPDU_AndroidSMS_KeepaliveResp : OzPDU_AndroidSMS
    {
        public const string ACTION = "keepalive_resp";

        public OzPDU_AndroidSMS_KeepaliveResp() : base(ACTION)
        {
        }

        public override string ToString()
        {
            return "Keepalive response; Sequence: " + Sequence;
        }
    }
}
