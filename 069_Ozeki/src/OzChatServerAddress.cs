/*
 * Serializable record of where a chat domain is served: the domain plus its HTTP and UDP
 * addresses. It is kept as a managed item, so the address manager can find it by Domain.
 */
namespace Ozeki
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents a item for the config manager.
    /// </summary>
    [OzA_NiceTypeName("Server address")]
    [DataContract(Name = "OzChatServerAddress", Namespace = "Ozeki")]
    public class OzChatServerAddress : OzManagedItem
    {
        //-------------------------------------------------------------
        #region Properties
        //-------------------------------------------------------------
        [DataMember]
        public string Domain { get; set; }

        /// <summary>
        /// For downloaded entries, this is either the normalized URL or the first line of chat.txt.
        /// </summary>
        [DataMember]
        public string HttpAddress { get; set; }

        [DataMember]
        public string UdpAddress { get; set; }
        #endregion
    }
} // EOF namespace Ozeki
