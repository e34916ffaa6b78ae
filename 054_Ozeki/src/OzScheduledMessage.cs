using System.Runtime.Serialization;
namespace Ozeki
{
    /// <summary>
    /// A scheduled message to be sent at a predefined time
    /// </summary>
    [OzA_NiceTypeName("Scheduled message")]
    [DataContract(Name = "OzScheduledMessage", Namespace = "Ozeki")]
    public class OzScheduledMessage
    {
        /// <summary>
        /// ID of scheduled job
        /// </summary>
        [DataMember]
        public string id;
        /// <summary>
        /// Order of scheduled job
        /// </summary>
        [DataMember]
        public int order;
        /// <summary>
        /// Who to send the message
        /// </summary>
        [DataMember]
        public string sender;
        /// <summary>
        /// Where to send the message
        /// </summary>
        [DataMember]
        public string recipient;
        /// <summary>
        /// Text to send
        /// </summary>
        [DataMember]
        public string messagedata;
        /// <summary>
        /// When should the message be sent
        /// </summary>
        [DataMember]
        public string sendondate;
    }
}
