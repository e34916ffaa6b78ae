/*
 * Top-level Nexmo submit response, bound by name to "message-count" and to the array of
 * per-message results.
 */
using Ozeki.Base;
using Ozeki.Common;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract]
    public class OzNexmoResponse
    {
        [DataMember(Name = "message-count")]
        public int MessageCount { get; private set; }

        [DataMember(Name = "messages")]
        public OzNexmoMessageSubmitResult[] Messages { get; private set; }
    }
}
