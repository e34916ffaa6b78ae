/*
 * Declares serializable data contracts for cluster data: a base type carrying a Message string, a
 * config type holding each category as a list of byte arrays, and an addressbook record with a
 * data string and a contact list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Ozeki
{
    [DataContract(Name = "OzClusterData", Namespace = "Ozeki")]
    public class OzClusterData
    {
        [DataMember(Name = "Message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// Serialized under the contract name OzClusterConfig rather than its class name. The
    /// constructor sets Message to config, so every new instance carries that value.
    /// </summary>
    [DataContract(Name = "OzClusterConfig", Namespace = "Ozeki")]
    public class OzClusterMessage : OzClusterData
    {
        [DataMember(Name = "Computers")]
        public List<byte[]> Computers;
        /// <summary>
        /// The IPAddresses field is serialized under the member name Resources, not under its own
        /// name.
        /// </summary>
        [DataMember(Name = "Resources")]
        public List<byte[]> IPAddresses;
        [DataMember(Name = "Services")]
        public List<byte[]> Services;
        [DataMember(Name = "ServiceConfigs")]
        public List<byte[]> ServiceConfigs;
        [DataMember(Name = "Addressbooks")]
        public List<byte[]> Addressbooks;
        [DataMember(Name = "Connections")]
        public List<byte[]> Connections;
        [DataMember(Name = "Content")]
        public List<byte[]> Content;
        [DataMember(Name = "Alerts")]
        public List<byte[]> Alerts;
        public OzClusterMessage()
        {
            Message = "config";
        }
    }

    [DataContract(Name = "OzClusterAddressbook", Namespace = "Ozeki")]
    public class OzClusterAddressbook
    {
        [DataMember(Name = "Data")]
        public string Data { get; set; }
        /// <summary>
        /// The Contact property is serialized under the name Contacts.
        /// </summary>
        [DataMember(Name = "Contacts")]
        public List<string> Contact { get; set; }
    }
}
