using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// What a dialer job delivers: its name, the address book whose contacts get the content, the
    /// content and the connection that sends it. Only the IDs are stored; after loading, the
    /// address book, the content and the connection are looked up in their managers when read.
    /// </summary>
    [DataContract(Name = "OzDialerJobRequest", Namespace = "Ozeki")]
    public class OzDialerJobRequest : OzManagedItemWithName
    {
        private OzAddressBook _addressBook;
        private OzContent _content;
        private OzC _connection;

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
            get { return _addressBook ?? (_addressBook = OzAddressbookManager.Instance[AddressBook_ID]); }
            set
            {
                _addressBook = value;
                AddressBook_ID = value == null ? null : value.ID;
            }
        }

        public OzContent ContentToDeliver
        {
            get { return _content ?? (_content = OzContentManager.Instance[Content_ID]); }
            set
            {
                _content = value;
                Content_ID = value == null ? null : value.ID;
            }
        }

        public OzC ConnectionDevice
        {
            get { return _connection ?? (_connection = OzConnectionManager.Instance[Connection_ID]); }
            set
            {
                _connection = value;
                Connection_ID = value == null ? null : value.ID;
            }
        }
    }
}
