using System.Collections.Generic;
using System.Runtime.Serialization;
namespace Ozeki
{
    /// <summary>
    /// List of scheduled messages
    /// </summary>
    [OzA_NiceTypeName("Scheduled message list")]
    [DataContract(Name = "OzScheduledMessageList", Namespace = "Ozeki")]
    public class OzScheduledMessageList
    {
        /// <summary>
        /// HTTP status code
        /// </summary>
        [DataMember]
        public string status;
        /// <summary>
        /// Error message if any of the scheduled messages are incorrect
        /// </summary>
        [DataMember]
        public string errormessage;
        /// <summary>
        /// Number of scheduled messages
        /// </summary>
        [DataMember]
        public string messagecount;
        /// <summary>
        /// List of scheduled messages
        /// </summary>
        [DataMember]
        public List<OzScheduledMessage> messages;
    }
}
