using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// HTTP link to a remote station.
    /// Serializable object for storing the data on the chat host.
    /// </summary>
    [OzA_NiceTypeName("Http link")]
    [DataContract(Name = "OzHTTPLink", Namespace = "Ozeki")]
    public class OzHttpLink : OzManagedItemWithName
    {
        /// <summary>
        /// Setting the ID from outside will trigger a rename
        /// </summary>
        [DataMember]
        public String RemoteStationID
        {
            // The station ID doubles as the item's ID and is serialized under this name.
            get
            {
                return this.ID;
            }

            set
            {
                this.ID = value;
            }
        }

        /// <summary>
        /// These are serialized as public fields through DataMember, so renaming them changes the
        /// stored data.
        /// </summary>
        [DataMember]
        public String RemoteEndpoint;

        [DataMember]
        public String RemoteStationPublicKey;

        [DataMember]
        public String MyPublicIP;

        [DataMember]
        public String MyPrivateKey;
    }

}
