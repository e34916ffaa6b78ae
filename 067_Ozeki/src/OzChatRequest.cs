/*
 * Base JSON request for chat API actions. Every instance carries client version code 2 and a UTC
 * timestamp taken when it is built. Optional friend, conversation, instance and message IDs are
 * dropped from Json.NET output when null, while userid is always written.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract()]
    internal class OzChatRequest : OzJsonApiRequest
    {
        [DataMember]
        public int clientversioncode;

        [DataMember]
        public string timestamp;

        /// <summary>
        /// Json.NET omits this field when null; the other IDs with this attribute behave the same
        /// way.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [DataMember]
        public string friendid;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [DataMember]
        public string conversationid;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [DataMember]
        public string instance;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [DataMember]
        public string messageid;

        [DataMember]
        public string userid;

        public OzChatRequest(string action) : this()
        {
            // The parameterless constructor runs first, so version and timestamp are set before
            // the action.
            this.action = action;
        }

        public OzChatRequest() : base()
        {
            this.clientversioncode = 2;
            // The timestamp marks when the request object is built, not when it is sent.
            this.timestamp = OzDateTime.UtcNowMySQLString;
        }
    }
}
