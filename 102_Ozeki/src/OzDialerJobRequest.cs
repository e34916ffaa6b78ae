using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// What a dialer job delivers: its name, the address book whose contacts get the content, the
    /// content and the connection that sends it. Only the IDs are stored; the address book, the
    /// content and the connection are looked up in their managers when read.
    /// </summary>
    [DataContract(Name = "OzDialerJobRequest", Namespace = "Ozeki")]
    public class OzDialerJobRequest : OzManagedItemWithName
    {
        [DataMember]
        public DateTime Created { get; set; }

        [DataMember]
        public string AddressBook_ID { get; set; }

        [DataMember]
        public string Content_ID { get; set; }

        [DataMember]
        public string Connection_ID { get; set; }

        public OzDialerJobRequest()
        {
            Created = OzDateTime.Now;
        }

        public OzAddressBook AddressBook
        {
            get { return OzAddressbookManager.Instance[AddressBook_ID]; }
            set { AddressBook_ID = value == null ? null : value.ID; }
        }

        public OzContent ContentToDeliver
        {
            get { return OzContentManager.Instance[Content_ID]; }
            set { Content_ID = value == null ? null : value.ID; }
        }

        public OzC ConnectionDevice
        {
            get { return OzConnectionManager.Instance[Connection_ID]; }
            set { Connection_ID = value == null ? null : value.ID; }
        }
    }
}
