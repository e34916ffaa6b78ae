/*
 * Packs an address book and its contacts into byte arrays for export, and rebuilds an address book
 * from those bytes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzAddressbook", Namespace = "Ozeki")]
    class OzExportedAddressbookWithItems
    {
        [DataMember()]
        byte[] addressbook;
        [DataMember()]
        List<byte[]> contacts;

        public OzExportedAddressbookWithItems(OzAddressBook addressBook)
        {
            addressbook = OzSerialize.Serialize_Env_ToBytes(addressBook, false, null);

            contacts = addressBook.SerializedItemList;
        }

        public OzAddressBook ToAddressBook()
        {
            string msg;
            // The deserialization message is not checked; the cast assumes the bytes hold an
            // OzAddressBook, and the contact bytes are attached as they are.
            OzAddressBook result = (OzAddressBook)OzSerialize.Deserialize_Env_FromBytes(addressbook, false, null, out msg);
            result.SerializedItemList = contacts;
            return result;
        }
    }//OzExportedAddressbookWithItems
}
