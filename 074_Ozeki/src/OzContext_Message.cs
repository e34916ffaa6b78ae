/*
 * Context holding the message a business event was built from; the hub's HandleBusinessEvent sets
 * it.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzContext_Message", Namespace = "Ozeki")]
    public class OzContext_Message : OzContext
    {
        public OzMessage Message;

        public OzContext_Message(OzMessage m)
        {
            Message = m;
        }
    }
}
